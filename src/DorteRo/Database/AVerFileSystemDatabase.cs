/*
 * Stores a recordings folder's sub-folders, media files, game tags and pending upload tasks in a
 * SQLite file. Every incoming path goes through Relative, which turns an absolute path under the
 * database folder into the form "\sub\c.avi" and passes any other path through with its slashes
 * normalised; Absolute turns stored paths back into full ones for callers. Each call opens a
 * connection through Open and closes it again via the Execute and Query helpers, which bind
 * arguments to @p0, @p1 and so on. SyncRecords keeps one connection and one transaction for the
 * whole rescan. Search narrows by folder in SQL, then filters and sorts in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InfoTracker;
using Microsoft.Data.Sqlite;

namespace DorteRo.Database
{
    /// <summary>
    /// IAVerFileSystemDatabase on a SQLite file. Folders and files are kept by their path relative
    /// to the folder that holds the database file, in the form "\Game1\a.mp4" ("" for that folder),
    /// so a database still finds its files after its whole folder is moved. Each call opens a
    /// connection and closes it again.
    /// </summary>
    public class AVerFileSystemDatabase : IAVerFileSystemDatabase
    {
        /// <summary>
        /// IF NOT EXISTS lets the constructor run this on an existing file without touching its
        /// data. Files.Directory holds the parent folder in the same relative form, "" for the
        /// database folder itself.
        /// </summary>
        private const string SCHEMA = @"
CREATE TABLE IF NOT EXISTS Directories (Path TEXT PRIMARY KEY, Parent TEXT);
CREATE TABLE IF NOT EXISTS GameTags (ID INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT NOT NULL UNIQUE);
CREATE TABLE IF NOT EXISTS Files (Path TEXT PRIMARY KEY, Directory TEXT NOT NULL, Size INTEGER, Date INTEGER,
    GameTagID INTEGER REFERENCES GameTags (ID), SubTag TEXT, Thumbnail BLOB);
CREATE TABLE IF NOT EXISTS Pre_Upload_task (ID INTEGER PRIMARY KEY AUTOINCREMENT, FileName TEXT, Title TEXT,
    Description TEXT, Tag TEXT, Category TEXT);";
        /// <summary>
        /// The LEFT JOIN keeps files that have no game tag, with a NULL name in column 3. ReadFile
        /// reads the columns by these positions 0 to 5. The trailing space lets a WHERE clause be
        /// appended directly.
        /// </summary>
        private const string SELECT_FILES = "SELECT f.Path, f.Size, f.Date, g.Name, f.SubTag, f.Thumbnail FROM Files f LEFT JOIN GameTags g ON g.ID = f.GameTagID ";
        /// <summary>True when the path in column {0} is the folder @p0 or lies below it.</summary>
        private const string UNDER_P0 = @"(@p0 = '' OR {0} = @p0 OR substr({0}, 1, length(@p0) + 1) = @p0 || '\')";
        /// <summary>
        /// An existing folder row is left as it is, Parent included.
        /// </summary>
        private const string UPSERT_DIRECTORY = "INSERT OR IGNORE INTO Directories (Path, Parent) VALUES (@p0, @p1)";
        /// <summary>
        /// On a known path only Size and Date change, so the game tag, sub tag and thumbnail
        /// survive a rescan. Directory is written only when the row is new.
        /// </summary>
        private const string UPSERT_FILE = "INSERT INTO Files (Path, Directory, Size, Date) VALUES (@p0, @p1, @p2, @p3) ON CONFLICT (Path) DO UPDATE SET Size = @p2, Date = @p3";

        /// <summary>
        /// The database file's folder without the final separator. It is the prefix for Absolute
        /// and the root that Under tests against.
        /// </summary>
        private string m_strRoot;
        private string m_strConnection;

        public AVerFileSystemDatabase(string strDbFile)
        {
            // "D:\Rec\RECentralV2.db" gives "D:\Rec". A path with no separator at all makes
            // LastIndexOfAny return -1, and Substring then throws.
            m_strRoot = strDbFile.Substring(0, strDbFile.LastIndexOfAny(new char[] { '\\', '/' }));
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            // SQLite does not see Mono's path mapping, so the Windows separators are mapped here.
            builder.DataSource = strDbFile.Replace('\\', Path.DirectorySeparatorChar);
            // With pooling off, disposing a connection really closes the file, so nothing keeps it
            // open between calls.
            builder.Pooling = false;
            // Only this first open may create the file, because the schema has to be written into
            // it.
            builder.Mode = SqliteOpenMode.ReadWriteCreate;
            m_strConnection = builder.ToString();
            // The command text holds several statements, and Microsoft.Data.Sqlite runs all of
            // them.
            Execute(SCHEMA);
            // Later calls do not create the file again once RemoveDatabase has deleted it.
            builder.Mode = SqliteOpenMode.ReadWrite;
            m_strConnection = builder.ToString();
        }

        public DbDirectory GetDbDirectory(string strPath)
        {
            // Gives null when no row matches, including for a path outside the database folder,
            // which Relative leaves absolute.
            return Query("SELECT Path FROM Directories WHERE Path = @p0", ReadDirectory, Relative(strPath)).FirstOrDefault();
        }

        public List<DbDirectory> GetSubDirectories(string strParent)
        {
            // Only direct children: a folder "\Game1\Clips" has Parent "\Game1", and a top-level
            // folder has Parent "".
            return Query("SELECT Path FROM Directories WHERE Parent = @p0 ORDER BY Path", ReadDirectory, Relative(strParent));
        }

        public List<DbFile> GetFiles(string strDirectory)
        {
            // Only files directly in the folder; files in its sub-folders are left out.
            return Query(SELECT_FILES + "WHERE f.Directory = @p0 ORDER BY f.Path", ReadFile, Relative(strDirectory));
        }

        public DbFile GetDbFile(string strFullName)
        {
            return Query(SELECT_FILES + "WHERE f.Path = @p0", ReadFile, Relative(strFullName)).FirstOrDefault();
        }

        public List<DbFile> Search(DbDirectory dir, string strKeyword)
        {
            // The short form uses no tag filters, name order ascending, no count limit and no
            // extension filter.
            return Search(dir, strKeyword, null, null, EnumSearchOrder.Name, true, 0, null);
        }

        public List<DbFile> Search(DbDirectory dir, string strKeyword, string strGameTag, string strSubTag, EnumSearchOrder order, bool bAscendant, int nCount, List<string> listFilters)
        {
            // A folder the database does not hold gives an empty list rather than a search of
            // everything.
            if (null == dir)
            {
                return new List<DbFile>();
            }
            // dir.Path is already relative and is passed without Relative. The SQL keeps the
            // folder and everything below it: "\Game1" matches "\Game1" and "\Game1\x" but not
            // "\Game10", and "" matches every file. The keyword, tags and extensions are then
            // matched in memory, ignoring case.
            IEnumerable<DbFile> files = Query(SELECT_FILES + "WHERE " + string.Format(UNDER_P0, "f.Directory"), ReadFile, dir.Path).Where(file =>
                Holds(file.FileName, strKeyword) && Holds(file.GameTag, strGameTag) && Holds(file.SubTag, strSubTag) &&
                ((null == listFilters) || listFilters.Exists(strExt => string.Equals(strExt, Path.GetExtension(file.FileName), StringComparison.OrdinalIgnoreCase))));

            // The keys are boxed, so the default object comparer orders the values. Names use
            // string's own culture-aware comparison, not an ordinal one.
            Func<DbFile, object> key;
            switch (order)
            {
                case EnumSearchOrder.Date: key = file => file.Date; break;
                case EnumSearchOrder.Size: key = file => file.Size; break;
                default: key = file => file.FileName; break;
            }
            files = bAscendant ? files.OrderBy(key) : files.OrderByDescending(key);
            // A zero or negative count keeps every match.
            if (0 < nCount)
            {
                files = files.Take(nCount);
            }
            // The filters and the sort run lazily and only take effect here.
            return files.ToList();
        }

        /// <summary>
        /// An empty or null tag adds no GameTags row; the subquery then finds none and sets
        /// GameTagID to NULL, which clears the file's tag. A null thumbnail or sub tag is likewise
        /// stored as NULL.
        /// </summary>
        public bool UpdateFileInfo(DbFile file)
        {
            // The game tag is added only for a file the database holds; the update then counts one row.
            return 0 < Execute(@"
INSERT OR IGNORE INTO GameTags (Name) SELECT @p1 WHERE @p1 <> '' AND EXISTS (SELECT 1 FROM Files WHERE Path = @p0);
UPDATE Files SET GameTagID = (SELECT ID FROM GameTags WHERE Name = @p1), SubTag = @p2, Thumbnail = @p3 WHERE Path = @p0;",
                Relative(file.FullPath), file.GameTag, file.SubTag, file.Thumbnail);
        }

        public bool DeleteFile(string strFullName)
        {
            // Only a recorded file can be deleted; a file that is on disk but has no record gives
            // false.
            DbFile file = GetDbFile(strFullName);
            if (null == file)
            {
                return false;
            }
            try
            {
                // File.Delete does not throw for a file that is already gone, so a stale record is
                // still removed below. If the delete throws, the record stays.
                File.Delete(file.FullPath);
            }
            catch (Exception expErr)
            {
                CAVerDebug.ExceptionLog(expErr.Message);
                return false;
            }
            // This uses the same relative key that GetDbFile looked up.
            Execute("DELETE FROM Files WHERE Path = @p0", Relative(strFullName));
            return true;
        }

        /// <summary>
        /// Deletes every file and sub-folder that the database holds under the folder, and the
        /// folder itself unless it is the database's own folder; the database file stays.
        /// </summary>
        public bool DeleteDirectory(string strFullName)
        {
            // A folder with no record gives false, even if it exists on disk.
            DbDirectory dir = GetDbDirectory(strFullName);
            if (null == dir)
            {
                return false;
            }
            try
            {
                // The files of the folder and of all its sub-folders are deleted first.
                foreach (string strFile in Query("SELECT Path FROM Files WHERE " + string.Format(UNDER_P0, "Directory"), ReadPath, dir.Path))
                {
                    File.Delete(Absolute(strFile));
                }
                // Path <> '' keeps the database folder and its database file. A nested folder may
                // already be gone with its parent's recursive delete, hence the Exists test. The
                // recursive delete also removes any files that have no record.
                foreach (string strDir in Query("SELECT Path FROM Directories WHERE Path <> '' AND " + string.Format(UNDER_P0, "Path"), ReadPath, dir.Path))
                {
                    if (Directory.Exists(Absolute(strDir)))
                    {
                        Directory.Delete(Absolute(strDir), true);
                    }
                }
            }
            catch (Exception expErr)
            {
                CAVerDebug.ExceptionLog(expErr.Message);
                return false;
            }
            // Records are removed only after every disk delete has succeeded. A failure partway
            // returns false with all records kept.
            Execute("DELETE FROM Files WHERE " + string.Format(UNDER_P0, "Directory") + "; DELETE FROM Directories WHERE Path <> '' AND " + string.Format(UNDER_P0, "Path"), dir.Path);
            return true;
        }

        /// <summary>
        /// Copies on disk without overwriting; a target under the database folder is recorded with
        /// the source's game tag, sub tag and thumbnail.
        /// </summary>
        public bool CopyFile(string strSrcFullName, string strDesFullName)
        {
            // The source must have a record; its tags and thumbnail are copied from that record
            // further down.
            DbFile file = GetDbFile(strSrcFullName);
            if (null == file)
            {
                return false;
            }
            try
            {
                // With overwrite off, an existing target throws and the method returns false.
                File.Copy(file.FullPath, strDesFullName, false);
            }
            catch (Exception expErr)
            {
                CAVerDebug.ExceptionLog(expErr.Message);
                return false;
            }
            // A target outside the database folder is copied on disk only and never recorded.
            string strRelative = Under(strDesFullName);
            if (null != strRelative)
            {
                FileInfo info = new FileInfo(strDesFullName);
                // The row must exist before UpdateFileInfo, which only updates rows already there.
                // It takes the copy's own size and write time.
                Execute(UPSERT_FILE, strRelative, Parent(strRelative), info.Length, info.LastWriteTime.Ticks);
                file.FullPath = strDesFullName;
                // The record read from the source, now pointing at the target, carries the
                // source's tags and thumbnail over.
                UpdateFileInfo(file);
            }
            return true;
        }

        public int GetGameTagID(string strGameTagName)
        {
            // No row gives default(int), which is 0. AUTOINCREMENT IDs start at 1, so 0 always
            // means no such tag.
            return Query("SELECT ID FROM GameTags WHERE Name = @p0", reader => reader.GetInt32(0), strGameTagName).FirstOrDefault();
        }

        public string GetGameTagName(int nGameTagID)
        {
            // ReadPath serves here simply to read the first text column.
            return Query("SELECT Name FROM GameTags WHERE ID = @p0", ReadPath, nGameTagID).FirstOrDefault();
        }

        public List<string> GetGameTagList()
        {
            // ID order is the order in which the tags were created.
            return Query("SELECT Name FROM GameTags ORDER BY ID", ReadPath);
        }

        /// <summary>
        /// Renames tag src for every file that has it; into a tag that exists already, the two merge.
        /// </summary>
        public bool UpdateGameTagInfo(string strSrcGameTagName, string strDestGameTag)
        {
            int nSrcID = GetGameTagID(strSrcGameTagName);
            if (0 == nSrcID)
            {
                return false;
            }
            int nDestID = GetGameTagID(strDestGameTag);
            // If the target name is free, or names the same tag, the row is renamed in place.
            // Example: Halo is 1 and there is no Doom, so row 1 becomes Doom.
            if ((0 == nDestID) || (nSrcID == nDestID))
            {
                Execute("UPDATE GameTags SET Name = @p1 WHERE ID = @p0", nSrcID, strDestGameTag);
            }
            else
            {
                // Merge: with Quake as 2 and Doom as 1, files tagged 2 move to 1 and row 2 is
                // deleted. Name is UNIQUE, so renaming row 2 instead would fail.
                Execute("UPDATE Files SET GameTagID = @p1 WHERE GameTagID = @p0; DELETE FROM GameTags WHERE ID = @p0", nSrcID, nDestID);
            }
            return true;
        }

        public List<UploadTask> GetPreUploadTaskListFromDB()
        {
            // Columns that were stored as NULL come back as null.
            return Query("SELECT FileName, Title, Description, Tag, Category FROM Pre_Upload_task ORDER BY ID", reader => new UploadTask
            {
                FileName = ReadText(reader, 0),
                Title = ReadText(reader, 1),
                Description = ReadText(reader, 2),
                Tag = ReadText(reader, 3),
                Category = ReadText(reader, 4),
            });
        }

        public void AddUploadTaskListToDB(UploadTask task)
        {
            // Null fields are bound as NULL by Command.
            Execute("INSERT INTO Pre_Upload_task (FileName, Title, Description, Tag, Category) VALUES (@p0, @p1, @p2, @p3, @p4)",
                task.FileName, task.Title, task.Description, task.Tag, task.Category);
        }

        public void ClearUploadTaskListInDB()
        {
            Execute("DELETE FROM Pre_Upload_task");
        }

        public bool SyncRecords(List<string> listDirectories, List<DbFile> listFiles)
        {
            // The database folder "" is seeded here, so its row is never deleted below.
            HashSet<string> setDirectories = new HashSet<string> { "" };
            HashSet<string> setFiles = new HashSet<string>();
            // One connection holds the transaction. An exception escapes this method before
            // COMMIT, and closing the connection then rolls everything back.
            using (SqliteConnection connection = Open())
            {
                // Closing the connection without COMMIT rolls the whole sync back.
                Execute(connection, "BEGIN");
                // The root row has a NULL Parent.
                Execute(connection, UPSERT_DIRECTORY, "", null);
                foreach (string strDirectory in listDirectories)
                {
                    // Paths come from the disk scan as absolute paths; Relative shortens them.
                    string strRelative = Relative(strDirectory);
                    setDirectories.Add(strRelative);
                    // For example, "\sub\deep" gets the parent "\sub".
                    Execute(connection, UPSERT_DIRECTORY, strRelative, Parent(strRelative));
                }
                foreach (DbFile file in listFiles)
                {
                    string strRelative = Relative(file.FullPath);
                    setFiles.Add(strRelative);
                    // The write time is stored as ticks and read back through new DateTime(ticks).
                    Execute(connection, UPSERT_FILE, strRelative, Parent(strRelative), file.Size, file.Date.Ticks);
                }
                // Query has already read every row into a list and closed its reader, so deleting
                // rows inside this loop is fine.
                foreach (string strPath in Query(connection, "SELECT Path FROM Files", ReadPath).Where(strPath => false == setFiles.Contains(strPath)))
                {
                    Execute(connection, "DELETE FROM Files WHERE Path = @p0", strPath);
                }
                foreach (string strPath in Query(connection, "SELECT Path FROM Directories", ReadPath).Where(strPath => false == setDirectories.Contains(strPath)))
                {
                    Execute(connection, "DELETE FROM Directories WHERE Path = @p0", strPath);
                }
                Execute(connection, "COMMIT");
            }
            // The result is always true once COMMIT runs; failures surface only as exceptions.
            return true;
        }

        /// <returns>The relative form of a path under the database folder, or null for one outside it.</returns>
        private string Under(string strPath)
        {
            string strFull = strPath.Replace('/', '\\').TrimEnd('\\');
            string strRoot = m_strRoot.Replace('/', '\\').TrimEnd('\\');
            // With root "D:\Rec", the path "d:/rec/Game1/a.mp4" matches: case is ignored and the
            // next character is '\', so the result is "\Game1\a.mp4". "D:\Rec2\x" fails because
            // '2' follows the root. The root itself gives "".
            if (strFull.StartsWith(strRoot, StringComparison.OrdinalIgnoreCase) && ((strFull.Length == strRoot.Length) || ('\\' == strFull[strRoot.Length])))
            {
                return strFull.Substring(strRoot.Length);
            }
            return null;
        }

        /// <summary>Takes the absolute and the relative form alike.</summary>
        private string Relative(string strPath)
        {
            // "\Game1\" and "/Game1" both become "\Game1". A path outside the folder is returned
            // absolute, so it matches no stored row.
            return Under(strPath) ?? strPath.Replace('/', '\\').TrimEnd('\\');
        }

        private string Absolute(string strRelative)
        {
            // The relative form begins with a separator, so plain concatenation builds a full
            // path: "D:\Rec" plus "\Game1\a.mp4".
            return m_strRoot + strRelative.Replace('\\', Path.DirectorySeparatorChar);
        }

        private static string Parent(string strRelative)
        {
            // "\sub\c.avi" gives "\sub", and "\a.mp4" gives "". For "" the index is -1, which is
            // clamped to 0 and gives "".
            return strRelative.Substring(0, Math.Max(0, strRelative.LastIndexOf('\\')));
        }

        private static bool Holds(string strValue, string strPart)
        {
            // An empty or null part matches anything. A null value fails any non-empty part.
            return string.IsNullOrEmpty(strPart) || ((null != strValue) && (0 <= strValue.IndexOf(strPart, StringComparison.OrdinalIgnoreCase)));
        }

        private DbFile ReadFile(SqliteDataReader reader)
        {
            string strPath = reader.GetString(0);
            return new DbFile
            {
                FileName = strPath.Substring(strPath.LastIndexOf('\\') + 1),
                FullPath = Absolute(strPath),
                Size = reader.GetInt64(1),
                Date = new DateTime(reader.GetInt64(2)),
                GameTag = ReadText(reader, 3),
                SubTag = ReadText(reader, 4),
                Thumbnail = reader.IsDBNull(5) ? null : (byte[])reader.GetValue(5),
            };
        }

        private static DbDirectory ReadDirectory(SqliteDataReader reader)
        {
            return new DbDirectory { Path = reader.GetString(0) };
        }

        private static string ReadPath(SqliteDataReader reader)
        {
            return reader.GetString(0);
        }

        private static string ReadText(SqliteDataReader reader, int nColumn)
        {
            return reader.IsDBNull(nColumn) ? null : reader.GetString(nColumn);
        }

        private SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection(m_strConnection);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Opens its own connection and closes it after the one command.
        /// </summary>
        private int Execute(string strSql, params object[] args)
        {
            using (SqliteConnection connection = Open())
            {
                return Execute(connection, strSql, args);
            }
        }

        private List<T> Query<T>(string strSql, Func<SqliteDataReader, T> read, params object[] args)
        {
            using (SqliteConnection connection = Open())
            {
                return Query(connection, strSql, read, args);
            }
        }

        private static int Execute(SqliteConnection connection, string strSql, params object[] args)
        {
            using (SqliteCommand command = Command(connection, strSql, args))
            {
                // The result counts the rows changed by all statements in the text; UpdateFileInfo
                // tests it.
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// All rows are read into the list before the reader and connection close, so the results
        /// outlive both.
        /// </summary>
        private static List<T> Query<T>(SqliteConnection connection, string strSql, Func<SqliteDataReader, T> read, params object[] args)
        {
            List<T> list = new List<T>();
            using (SqliteCommand command = Command(connection, strSql, args))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    list.Add(read(reader));
                }
            }
            return list;
        }

        /// <summary>Binds the arguments, in order, to @p0, @p1, ...</summary>
        private static SqliteCommand Command(SqliteConnection connection, string strSql, object[] args)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = strSql;
            for (int i = 0; i < args.Length; i++)
            {
                // A null argument is bound as DBNull, which stores SQL NULL.
                command.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            }
            return command;
        }
    }
}
