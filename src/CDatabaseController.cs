using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using DorteRo;
using DorteRo.Database;
using Microsoft.Win32;
using InfoTracker;
using System.Windows.Media.Imaging;
using Microsoft.WindowsAPICodePack.Shell;

namespace MgrControllayer
{
    /// <summary>
    /// Process-wide single instance reached through Singleton; the public constructor is still
    /// callable and would build a second watcher and re-run the registry setup.
    /// </summary>
    public sealed class CDatabaseController
    {
        /// <summary>
        /// Volatile so the unlocked first null check in Singleton never sees a reference to a
        /// half-built instance.
        /// </summary>
        private static volatile CDatabaseController m_objInstance = null;      // 負責放置物件的地方(new出來的物件會放置在這個變數裡面)
        private static object m_objInstanceLock = new object();                // 負責執行緒保護存取用的物件

        /// <summary>
        /// Guards CreateDatabase, both SearchFiles overloads and GetDatabaseFiles against each
        /// other; the other database calls here do not take it.
        /// </summary>
        private object m_objSync = new object();                               // 負責 Database 執行緒保護物件
        /// <summary>
        /// Starts with a backslash because it is appended straight onto a directory path with no
        /// separator, e.g. "C:\Videos" becomes "C:\Videos\RECentralV2.db".
        /// </summary>
        private const string RECENTRAL_DB_NAME = @"\RECentralV2.db";
        private string DEFAULT_FOLDER = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyVideos) + @"\RECentral";
        public static CDatabaseController Singleton
        {
            get
            {
                // Double-checked lock: the outer test skips locking once the instance exists, and
                // the inner test stops two threads that both saw null from each building one.
                if (null == m_objInstance)
                {
                    lock (m_objInstanceLock)
                    {
                        if (null == m_objInstance)
                        {
                            m_objInstance = new CDatabaseController();
                        }
                    }
                }
                return m_objInstance;
            }
        }

        public AVerFileSystemWatcher Watcher
        {
            get;
            private set;
        }

        public CDatabaseController()
        {
            CAVerDebug.Log("+");
            if (null == Watcher)
            {
                Watcher = new AVerFileSystemWatcher();
            }
            // Runs from the constructor, so the first Singleton access may create a folder under
            // My Videos and write the registry list.
            InitialDatabase();

            CAVerDebug.Log("-");
        }

        private bool InitialDatabase()
        {
            bool bResult = false;
            // The list is read before the default folder is created; only an empty or absent
            // registry value causes the default folder to be registered.
            string strFolderList = ReadFolderList();
            if (false == Directory.Exists(DEFAULT_FOLDER))
            {
                Directory.CreateDirectory(DEFAULT_FOLDER);
            }
            if ("" == strFolderList)
            {
                AddDatabaseDirectory(DEFAULT_FOLDER);
            }

            // Always returns false; callers should not treat the result as meaningful.
            return bResult;
        }

        public string DefaultDirectory
        {
            get
            {
                // Re-registers the default folder on every read; AddDatabaseDirectory skips it
                // when it is already listed or no longer exists.
                AddDatabaseDirectory(DEFAULT_FOLDER);
                return DEFAULT_FOLDER;               
            }
        }
        /// <summary>
        /// Creates a new Database.
        /// If a previously deleted Database exists, this will overwrite the file.
        /// </summary>
        /// <param name="strDirectory">Database directory path </param>
        /// <returns>True on success, False on Failure </returns>
        public bool CreateDatabase(string strDirectory)
        {
            CAVerDebug.Log("+");
            bool bResult = false;
            lock (m_objSync) 
            {
                string strDir = strDirectory + RECENTRAL_DB_NAME;

                try
                {
                    if (false == Directory.Exists(strDirectory))
                    {
                        Directory.CreateDirectory(strDirectory);
                    }

                    // Only a zero-length database file is removed so the factory can start fresh;
                    // a non-empty file is left as it is.
                    if (true == File.Exists(strDir))
                    {
                        FileInfo aFileInfo = new FileInfo(strDir);
                        if (null != aFileInfo)
                        {
                            if (0 == aFileInfo.Length)
                            {
                                File.Delete(strDir);
                            }
                        }
                    }

                    // The watcher is shared, so pointing it at this database replaces whatever
                    // directory and database it was watching before.
                    IAVerFileSystemDatabase aIAVerFileSystemDatabase = DorteRo.AVerFileSystemDatabaseFactory.CreateInstance(strDir);

                    if (null != Watcher)
                    {
                        Watcher.strDirectory = strDirectory;
                        Watcher.Database = aIAVerFileSystemDatabase;
                        Watcher.StartAutoSync();
                        // Blocks inside the lock until the first sync finishes, so the searches
                        // that need the same lock wait for it too.
                        Watcher.WaitSyncFinish(); //use infinity waiting
                    }

                    // Registered only after the sync returns; if anything above throws, the folder
                    // is not added to the registry list.
                    AddDatabaseDirectory(strDirectory);
                    
                    bResult = true;
                }
                catch (System.Exception expErr)
                {
                    CAVerDebug.ExceptionLog(expErr.Message);
                    bResult = false;
                }
            }
            CAVerDebug.Log("- Return={0}", bResult);
            return bResult;
        }

        /// <summary>
        /// Removes a Database from Mgr's database list.
        /// </summary>
        /// <param name="strDirectory">Database directory path </param>
        /// <returns>True on success, False on Failure </returns>
        public bool RemoveDatabase(string strDirectory, bool bDeleteFiles=false)
        {
            CAVerDebug.Log("+");
            bool bResult = false;

            if (true == File.Exists(strDirectory + RECENTRAL_DB_NAME))
            {
                try
                {
                    IAVerFileSystemDatabase database = DorteRo.AVerFileSystemDatabaseFactory.CreateInstance(strDirectory + RECENTRAL_DB_NAME);
                    if (bDeleteFiles && database != null)
                    {
                        // The result of the file deletion is combined below with the registry removal.
                        bResult = database.DeleteDirectory(strDirectory);
					}
                    // The database file is deleted even when bDeleteFiles is false; only the
                    // videos are kept in that case.
                    File.Delete(strDirectory + RECENTRAL_DB_NAME);
                    
                    // False when the folder was not in the registry list, even though the database
                    // file was deleted.
                    bResult = RemoveDatabaseDirectory(strDirectory) && (false == bDeleteFiles || bResult);
                }
                catch (System.Exception expErr)
                {
                    CAVerDebug.ExceptionLog(expErr.Message);
                    bResult = false;
                }
            }
            CAVerDebug.Log("- Return={0}", bResult);
            return bResult;
        }

        /// <summary>
        /// Moves a Database from one directory path to another.
        /// </summary>
        /// <param name="strSource">Existing Database directory path </param>
        /// <param name="strTarget">Moved Database directory path </param>
        /// <returns>True on success, False on Failure </returns>
        public bool MoveDatabase(string strSource, string strTarget)
        {
            CAVerDebug.Log("+");
            bool bResult = false;

            try
            {
                // Moves the whole directory, database file included, then registers the new path;
                // the source path stays in the registry list.
                Directory.Move(strSource, strTarget);
                AddDatabaseDirectory(strTarget);
                bResult = true;
            }
            catch (System.Exception expErr)
            {
                CAVerDebug.ExceptionLog(expErr.Message);
            }

            CAVerDebug.Log("- Return={0}", bResult);
            return bResult;
        }

        /// <summary>
        /// Copies a Database from one directory path to another.
        /// </summary>
        /// <param name="strSource">Existing Database directory path </param>
        /// <param name="strTarget">Moved Database directory path </param>
        /// <returns>True on success, False on Failure </returns>
        public bool CopyDatabase(string strSource, string strTarget)
        {
            CAVerDebug.Log("+");
            bool bResult = false;

            try
            {
                // Copies the database file into the target folder and refuses to overwrite an existing one.
                File.Copy(strSource + RECENTRAL_DB_NAME, strTarget + RECENTRAL_DB_NAME, false);
                bResult = true;
            }
            catch (System.Exception expErr)
            {
                CAVerDebug.ExceptionLog(expErr.Message);
            }

            CAVerDebug.Log("- Return={0}", bResult);
            return bResult;
        }

        /// <summary>
        /// To set the system file policy.
        /// </summary>
        /// <param name="list">A list includes following file extensions list: [.mpg, .mp4, .avi, .m2t, .ts, .dat, .m2v, .mpeg,.MOV, .flv, .264, .jpg, .gif, .bmp] </param>
        /// <returns>void </returns>
        public void SetFileFilters(List<string> list)
        {
            if (null != Watcher)
            {
                // Used by the ordered search below, which passes this list to the database as its
                // extension filter.
                Watcher.strFileFilters = list;
            }
        }

        /// <summary>
        /// To search files or directories in current database cache and deletes the Database file on all File System. 
        /// </summary>
        /// <param name="strFullName">The file to be removed. </param>
        /// <returns>True on success, False on Failure </returns>
        public bool DeleteFile(string strFullName)
        {
            bool bResult = false;

            if (null != Watcher)
            {
                // Throws if Watcher.Database has not been set yet, for example before any
                // CreateDatabase call.
                bResult = Watcher.Database.DeleteFile(strFullName);
            }

            return bResult;
        }

        /// <summary>
        /// To search files or directories in current database cache and deletes the Database file of the specified directory on all File System.
        /// </summary>
        /// <param name="strFullName">The directory to be removed, it includes all of files or directories. </param>
        /// <returns>True on success, False on Failure </returns>
        public bool DeleteDirectory(string strFullName)
        {
            bool bResult = false;

            if (null != Watcher)
            {
                bResult = Watcher.Database.DeleteDirectory(strFullName);
            }

            return bResult;
        }

        public bool CopyFile(string strSrcFullName, string strDesFullName)
        {
            bool bResult = false;

            if (null != Watcher)
            {
                bResult = Watcher.Database.CopyFile(strSrcFullName, strDesFullName);
            }

            return bResult;
        }

        /// <summary>
        /// To synchronize database.
        /// </summary>
        /// <returns>True on success, False on Failure </returns>
        public bool AutoSync()
        {
            bool bResult = false;

            if (null != Watcher)
            {
                bResult = Watcher.StartAutoSync();
                // Only the wait result is returned; the result of starting the sync is
                // overwritten.
                bResult = Watcher.WaitSyncFinish(); //use infinity waiting
            }

            return bResult;
        }

        /// <summary>
        /// Searches files or directories in the specified Database directory. 
        /// </summary>
        /// <param name="strDir">The Database directory to be searched. </param>
        /// <param name="strKeyword">A string keyword to match with the file name. When keyword is empty, all files will be retrieved.</param>
        /// <returns>A list of DbFile structure which contains file or directory information. </returns>
        public List<DbFile> SearchFiles(string strDir, string strKeyword)
        {
            CAVerDebug.Log("+");
            List<DbFile> listDbFiles = new List<DbFile>();
            lock (m_objSync)
            {
                if (null != Watcher)
                {
                    // Turns an absolute path under the watched directory into the relative form
                    // the database uses, e.g. watched "D:\Rec" and "D:\Rec\Game1" give "\Game1".
                    if (strDir != Watcher.strDirectory)
                    {
                        // Replace removes every occurrence of the watched path, not just a leading
                        // one.
                        strDir = strDir.Replace(Watcher.strDirectory, "");
                    }
                    listDbFiles = Watcher.Database.Search(Watcher.Database.GetDbDirectory(strDir), strKeyword);
                }
            }
            CAVerDebug.Log("- Count={0}", listDbFiles.Count);

            return listDbFiles;
        }

        /// <summary>
        /// Searches files or directories in the specified Database directory. 
        /// </summary>
        /// <param name="strDir">The Database directory to be searched. </param>
        /// <param name="strKeyword">A string keyword to match with the file name. When keyword is empty, all files will be retrieved.</param>
        /// <param name="strGameTag">A string keyword to match with the game tag.</param>
        /// <param name="strSubTag">A string keyword to match with the sub tag.</param>
        /// <param name="order">the sequence order</param>
        /// <param name="bAscendant">True if sort to ascendant of False if to descendant</param>
        /// <returns>A list of DbFile structure which contains file or directory information. </returns>
        public List<DbFile> SearchFiles(string strDir, string strKeyword, string strGameTag, string strSubTag, EnumSearchOrder order, bool bAscendant)
        {
            CAVerDebug.Log("+");
            List<DbFile> listDbFiles = new List<DbFile>();
            lock (m_objSync)
            {
                if (null != Watcher)
                {
                    if (strDir != Watcher.strDirectory)
                    {
                        strDir = strDir.Replace(Watcher.strDirectory, "");
                    }
                    // The zero count asks the database for every match, with no limit.
                    listDbFiles = Watcher.Database.Search(Watcher.Database.GetDbDirectory(strDir), strKeyword, strGameTag, strSubTag, order, bAscendant, 0, Watcher.strFileFilters);
                }
            }
            CAVerDebug.Log("- Count={0}", listDbFiles.Count);

            return listDbFiles;
        }

        /// <summary>
        /// Read "Watched Directories" from Regedit (Specific regedit value "DatabaseFolderList")
        /// </summary>
        /// <returns>List of Database directories </returns>
        public List<string> GetDatabaseDirectories()
        {
            CAVerDebug.Log("+");
            List<string> listResult = new List<string>();
            string strList = ReadFolderList();
            CAVerDebug.Log(strList);
            // Entries are separated by ';'; empty pieces and folders that no longer exist are
            // dropped, so an empty list returns an empty result.
            string [] strDirs = strList.Split(';');
            foreach(string strDir in strDirs)
            {
                CAVerDebug.Log(strDir);
                if (true == Directory.Exists(strDir))
                {
                    listResult.Add(strDir);
                }
            }

            CAVerDebug.Log("- Count={0}", listResult.Count);
            return listResult;
        }

        public List<DbFile> GetDatabaseFiles(string strDir)
        {
            CAVerDebug.Log("+");
            List<DbFile> listDbFiles = new List<DbFile>();

            lock (m_objSync)
            {
                if (null != Watcher)
                {
                    foreach (DbFile file in Watcher.Database.GetFiles(strDir))
                    {
                        // Keeps only the names the watcher accepts as target files, so entries for
                        // other file types are not returned.
                        if (true == Watcher.IsTargetFile(file.FileName))
                        {   
                            listDbFiles.Add(file);
                        }
                    }
                }
            }

            CAVerDebug.Log("- Count={0}", listDbFiles.Count);

            return listDbFiles;
        }

        public DbFile GetDbFile(string strFile)
        {
            if (null != Watcher)
            {
                return Watcher.Database.GetDbFile(strFile);
            }
            return null;
        }

        /// <summary>
        /// Uses the Database File struct as argument and writes its info(thumbnail, media info) to Database File struct.
        /// </summary>
        /// <param name="file">Database File struct. </param>
        /// <param name="strFullPath">File absolute path. </param>
        /// <returns></returns>
        public bool GetUpdateThumbnail(DbFile file, string strFullPath)
        {
            bool bResult = false;

            if (null != file)
            {
                OperatingSystem os = Environment.OSVersion;

                // if operating system is greater than or equal to 6(Window Vista)
                if (os.Version.Major >= 6)
                {
                    ShellFile shellFile = ShellFile.FromFilePath(strFullPath);

                    if (null != shellFile)
                    {
                        try
                        {
                            // The large shell thumbnail is stored as JPEG bytes; the database is
                            // updated only when this conversion succeeds.
                            file.Thumbnail = Convert2Byte(shellFile.Thumbnail.LargeBitmapSource);
                            bResult = true;
                        }
                        catch (System.Exception expErr)
                        {
                            CAVerDebug.ExceptionLog(expErr.Message);
                            bResult = false;
                        }
                        // Disposed on both the success and failure paths, since the catch does not
                        // rethrow.
                        shellFile.Dispose();
                        shellFile = null;
                    }                    
                }

                if (true == bResult)
                {
                    if (null != Watcher)
                    {
                        bResult = Watcher.Database.UpdateFileInfo(file);
                    }
                }
            }

            return bResult;
        }

        public bool UpdateDbFile(DbFile file)
        {
            bool bResult = false;

            if (null != file)
            {
                if (null != Watcher)
                {
                    bResult = Watcher.Database.UpdateFileInfo(file);
                }
            }

            return bResult;
        }

        /// <summary>
        /// Get the directory info underneath the parent path.
        /// </summary>
        /// <param name="strParent">Database absolute path. </param>
        /// <returns>DbDirectory list. </returns>
        public List<DbDirectory> GetSubDirectories(string strParent)
        {
            List<DbDirectory> directories = new List<DbDirectory>();
            // A null or empty parent gives an empty list instead of querying the database.
            if ((null != strParent) && ("" != strParent))
            {
                if (null != Watcher)
                {
                    directories = Watcher.Database.GetSubDirectories(strParent);
                }
            }
            return directories;
        }

        /// <summary>
        /// Get the DbDirectory info by the DB directory path.
        /// </summary>
        /// <param name="strPath">DB directory path </param>
        /// <returns>DbDirectory object</returns>
        public DbDirectory GetDbDirectory(string strPath)
        {
            if ((null != strPath) && ("" != strPath))
            {
                if (null != Watcher)
                {
                    return Watcher.Database.GetDbDirectory(strPath);
                }
            }        
            
            return null;
        }
        
        /// <summary>
        /// gets the ID on GameTag 
        /// </summary>
        /// <param name="strGameTagName">The target game tag name. </param>
        /// <returns>integer of ID on GameTag list</returns>
        public int GetGameTagID(string strGameTagName)
        {
            // Zero is returned when the name is null or there is no watcher.
            int nID = 0;
            if (null != strGameTagName)
            {
                if (null != Watcher)
                {
                    nID = Watcher.Database.GetGameTagID(strGameTagName);
                }
            }
            return nID;
        }

        /// <summary>
        /// gets the GameTag 
        /// </summary>
        /// <param name="nGameTagID">The target game tag index ID. </param>
        /// <returns>string of GameTag on list</returns>
        public string GetGameTagName(int nGameTagID)
        {
            string strName = null;
            if (null != Watcher)
            {
                strName= Watcher.Database.GetGameTagName(nGameTagID);
            }
            return strName;
        }

        public bool UpdateGameTagInfo(string strSrcGameTagName, string strDestGameTag)
        {
            bool bResult = false;
            if (null != strSrcGameTagName)
            {
                if (null != Watcher)
                {
                    bResult = Watcher.Database.UpdateGameTagInfo(strSrcGameTagName, strDestGameTag);
                }
            }
            return bResult;
        }

        /// <summary>
        /// gets the GameTag list no matter it sync or not
        /// </summary>
        /// <returns>list of GameTag on DB</returns>
        public List<string> GetGameTagList()
        {
            List<string> listGameTag = new List<string>();
            if (null != Watcher)
            {
                listGameTag = Watcher.Database.GetGameTagList();
            }
            return listGameTag;
        }

        /// <summary>
        /// Retrieves the Pre-Upload task list from table Pre_Upload_task.
        /// </summary>
        /// <returns>A Pre-Upload video list with its Title, Description, Tag and Category.</returns>
        public List<UploadTask> GetPreUploadTaskListFromDB()
        {
            List<UploadTask> listPreUploadTasks = new List<UploadTask>();

            if (null != Watcher && null != Watcher.Database)
            {
                listPreUploadTasks = Watcher.Database.GetPreUploadTaskListFromDB();
            }

            return listPreUploadTasks;
        }

        /// <summary>
        /// Insert the Pre-Upload task list into table Pre_Upload_task.
        /// </summary>
        /// <param name="_task">the upload task to be added</param>
        public void AddUploadTaskListToDB(UploadTask _task)
        {
            if (null != Watcher)
            {
                Watcher.Database.AddUploadTaskListToDB(_task);
            }
        }

        /// <summary>
        /// Deletes Pre-Upload task list from table Pre_Upload_task.
        /// </summary>
        public void ClearUploadTaskListInDB()
        {
            if (null != Watcher && null != Watcher.Database)
            {
                Watcher.Database.ClearUploadTaskListInDB();
            }
        }

        /// <summary>
        /// Read "Database Directories" from Regedit
        /// </summary>
        /// <returns>Regedit DatabaseFolderList value </returns>
        private string ReadFolderList()
        {
            string strFolderList = "";
            try
            {
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\DorteRo\RECentralV2", false);
                if (null != regKey)
                {
                    strFolderList = regKey.GetValue("DatabaseFolderList") as string;
                    regKey.Close();
                    // A missing value, or one that is not a string, is treated the same as an
                    // empty list.
                    if (null == strFolderList)
                    {
                        strFolderList = "";
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return strFolderList;
        }

        /// <summary>
        /// Update "Database Directories" in Regedit
        /// </summary>
        /// <param name="strList">Database Directories </param>
        /// <returns>True on success, False on Failure </returns>
        private bool WriteFolderList(string strList)
        {
            bool bResult = false;
            try
            {
                // CreateSubKey opens the key if it exists and creates it otherwise; the whole list
                // is rewritten each time.
                RegistryKey regKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\DorteRo\RECentralV2");
                regKey.SetValue("DatabaseFolderList", strList, RegistryValueKind.String);
                regKey.Close();            
                bResult = true;
            }
            catch (System.Exception)
            {
            }

            return bResult;
        }

        private byte [] Convert2Byte(BitmapSource source)
        {
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            // 100 is the highest JPEG quality, giving the largest thumbnail byte arrays.
            encoder.QualityLevel = 100;
            byte[] bytes = new byte[0];
            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                bytes = ms.ToArray();
                ms.Close();
            }

            return bytes;
        }

        private void AddDatabaseDirectory(string strDirectory)
        {
            CAVerDebug.Log("+");
            string strList = ReadFolderList();
            // The test compares whole entries of the raw list.
            if ((Directory.Exists(strDirectory)) && (-1 == Array.IndexOf(strList.Split(';'), strDirectory)))
            {
                // Doubled backslashes are collapsed only after the duplicate test, so an
                // unnormalized path is compared in its raw form.
                strDirectory = strDirectory.Replace(@"\\", @"\");
                if ("" != strList)
                {
                    // A separator is added only between entries, so the list has no leading ';'.
                    strDirectory = ";" + strDirectory;
                }
                strList += strDirectory;
                WriteFolderList(strList);
            }
            CAVerDebug.Log("-");
        }

        private bool RemoveDatabaseDirectory(string strDirectory)
        {
            bool bResult = false;
            string strList = ReadFolderList();
            strDirectory = strDirectory.Replace(@"\\", @"\");
            string[] strDirs = strList.Split(';');
            if (-1 != Array.IndexOf(strDirs, strDirectory))
            {
                // Only the matching entries are emptied and their ';' stays, e.g. "A;B;C" without "B"
                // becomes "A;;C"; GetDatabaseDirectories drops the empty piece.
                strList = string.Join(";", Array.ConvertAll(strDirs, strDir => strDir == strDirectory ? string.Empty : strDir));
                bResult = WriteFolderList(strList);
            }

            return bResult;
        }
    }
}
