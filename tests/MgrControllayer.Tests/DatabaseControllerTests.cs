/*
 * xUnit tests that drive CDatabaseController.Singleton against fresh temporary folders. They cover
 * database creation, keyword and filtered search, browsing, resync on request and by watching,
 * file and folder operations, game tags, pending upload tasks, and removing, moving and copying
 * databases. NewFolder builds the same fixture every time, with known sizes and write days, so
 * order and size assertions can be exact. Because the controller is shared, a test that changes
 * its file filters restores them afterwards. WaitFor polls for changes that the folder watcher
 * records in the background.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DorteRo.Database;
using MgrControllayer;
using Xunit;

// The tests share CDatabaseController.Singleton and its one watcher.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MgrControllayer.Tests
{
    /// <summary>
    /// Each test makes its own folder: a.mp4 (300 bytes), b.MP4 (100), note.txt and sub\c.avi (200),
    /// last written c, then a, then b. Runs need MONO_IOMAP=all and a scratch HOME (see README).
    /// </summary>
    public class DatabaseControllerTests
    {
        /// <summary>
        /// Appended to a folder path, this gives the database file that CreateDatabase is expected
        /// to write.
        /// </summary>
        private const string DB_NAME = @"\RECentralV2.db";

        private static CDatabaseController Ctrl
        {
            get { return CDatabaseController.Singleton; }
        }

        private static string NewFolder()
        {
            // A GUID in the name gives every test its own folder and records, although all tests
            // share one controller.
            string strDir = Path.Combine(Path.GetTempPath(), "mgrctl-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(strDir, "sub"));
            // Sizes are a 300, b 100 and c 200. The write days are c 1, a 2 and b 3, which the
            // date sort relies on. note.txt has an extension outside the default filters, so it is
            // never recorded.
            Write(Path.Combine(strDir, "a.mp4"), 300, 2);
            Write(Path.Combine(strDir, "b.MP4"), 100, 3);
            Write(Path.Combine(strDir, "note.txt"), 10, 1);
            Write(Path.Combine(strDir, "sub", "c.avi"), 200, 1);
            return strDir;
        }

        /// <summary>
        /// For tests that need the database already built; a failed creation stops the test here.
        /// </summary>
        private static string CreatedFolder()
        {
            string strDir = NewFolder();
            Assert.True(Ctrl.CreateDatabase(strDir));
            return strDir;
        }

        private static void Write(string strPath, int nSize, int nDay)
        {
            File.WriteAllBytes(strPath, new byte[nSize]);
            // nDay sets the day of the month, so a larger number means a later write.
            File.SetLastWriteTime(strPath, new DateTime(2024, 1, nDay));
        }

        private static string[] Names(List<DbFile> files)
        {
            // Ordinal sort, for assertions where the controller's order does not matter.
            return files.Select(file => file.FileName).OrderBy(strName => strName, StringComparer.Ordinal).ToArray();
        }

        private static string[] Ordered(List<DbFile> files)
        {
            // Keeps the controller's order, for the sort assertions.
            return files.Select(file => file.FileName).ToArray();
        }

        private static void SetTags(string strFile, string strGameTag, string strSubTag)
        {
            // The file must already have a record; otherwise file is null and the next line
            // throws.
            DbFile file = Ctrl.GetDbFile(strFile);
            file.GameTag = strGameTag;
            file.SubTag = strSubTag;
            Assert.True(Ctrl.UpdateDbFile(file));
        }

        [Fact]
        public void DefaultFolderIsCreatedAndListed()
        {
            // The default folder is expected under the user's Videos folder and must exist on
            // disk.
            string strDefault = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) + @"\RECentral";

            Assert.Contains(strDefault, Ctrl.GetDatabaseDirectories());
            Assert.Equal(strDefault, Ctrl.DefaultDirectory);
            Assert.True(Directory.Exists(strDefault));
        }

        [Fact]
        public void CreateDatabaseRecordsTheMediaFilesAndListsTheFolder()
        {
            string strDir = NewFolder();

            Assert.True(Ctrl.CreateDatabase(strDir));

            Assert.True(File.Exists(strDir + DB_NAME));
            // An empty keyword lists all recorded files, including sub\c.avi; note.txt is absent.
            Assert.Equal(new[] { "a.mp4", "b.MP4", "c.avi" }, Names(Ctrl.SearchFiles(strDir, "")));
            Assert.Contains(strDir, Ctrl.GetDatabaseDirectories());
        }

        [Fact]
        public void SearchByNameIgnoresCaseAndTakesSubFolders()
        {
            string strDir = CreatedFolder();

            // "A.MP" matches "a.mp4" with case ignored; "b.MP4" does not hold "a.mp", so it is not
            // matched.
            Assert.Equal(new[] { "a.mp4" }, Names(Ctrl.SearchFiles(strDir, "A.MP")));
            Assert.Equal(new[] { "c.avi" }, Names(Ctrl.SearchFiles(Path.Combine(strDir, "sub"), "")));
            // A folder with no record gives an empty list.
            Assert.Empty(Ctrl.SearchFiles(Path.Combine(strDir, "unknown"), ""));
        }

        [Fact]
        public void FilteredSearchNarrowsByTagsAndExtensionAndSorts()
        {
            string strDir = CreatedFolder();
            SetTags(Path.Combine(strDir, "a.mp4"), "Halo", "Boss fight");
            SetTags(Path.Combine(strDir, "sub", "c.avi"), "Halo", "Intro");

            Assert.Equal(new[] { "a.mp4", "b.MP4", "c.avi" }, Ordered(Ctrl.SearchFiles(strDir, "", null, null, EnumSearchOrder.Name, true)));
            // Date descending: b (day 3), a (day 2), c (day 1).
            Assert.Equal(new[] { "b.MP4", "a.mp4", "c.avi" }, Ordered(Ctrl.SearchFiles(strDir, "", null, null, EnumSearchOrder.Date, false)));
            // Size ascending: b 100, c 200, a 300.
            Assert.Equal(new[] { "b.MP4", "c.avi", "a.mp4" }, Ordered(Ctrl.SearchFiles(strDir, "", null, null, EnumSearchOrder.Size, true)));
            // The lowercase "halo" still matches the tag, and an empty sub tag matches every file.
            // Size descending then gives a, then c.
            Assert.Equal(new[] { "a.mp4", "c.avi" }, Ordered(Ctrl.SearchFiles(strDir, "", "halo", "", EnumSearchOrder.Size, false)));
            // Only "Boss fight" holds "boss".
            Assert.Equal(new[] { "a.mp4" }, Ordered(Ctrl.SearchFiles(strDir, "", "Halo", "boss", EnumSearchOrder.Name, true)));

            // The shared controller keeps the filter list, so it is restored in finally for the
            // tests that follow.
            List<string> listFilters = Ctrl.Watcher.strFileFilters;
            try
            {
                // The extension filter ignores case, so ".AVI" keeps c.avi.
                Ctrl.SetFileFilters(new List<string> { ".AVI" });
                Assert.Equal(new[] { "c.avi" }, Ordered(Ctrl.SearchFiles(strDir, "", null, null, EnumSearchOrder.Name, true)));
            }
            finally
            {
                Ctrl.SetFileFilters(listFilters);
            }
        }

        [Fact]
        public void BrowseGivesAFoldersOwnFilesAndSubFolders()
        {
            string strDir = CreatedFolder();

            // Only files directly in the folder; c.avi stays in sub.
            Assert.Equal(new[] { "a.mp4", "b.MP4" }, Names(Ctrl.GetDatabaseFiles(strDir)));
            // sub.Path is the relative form, and it is handed straight back to the controller.
            DbDirectory sub = Assert.Single(Ctrl.GetSubDirectories(strDir));
            Assert.Equal(new[] { "c.avi" }, Names(Ctrl.GetDatabaseFiles(sub.Path)));
            // The absolute and the relative path reach the same record.
            Assert.Equal(sub.Path, Ctrl.GetDbDirectory(Path.Combine(strDir, "sub")).Path);
            Assert.Null(Ctrl.GetDbDirectory(Path.Combine(strDir, "unknown")));
            Assert.Equal(300, Ctrl.GetDbFile(Path.Combine(strDir, "a.mp4")).Size);
            // The file is on disk but has no record, so the result is null.
            Assert.Null(Ctrl.GetDbFile(Path.Combine(strDir, "note.txt")));
        }

        [Fact]
        public void AutoSyncRecordsAddedAndDeletedFiles()
        {
            string strDir = CreatedFolder();
            string strAdded = Path.Combine(strDir, "sub", "added.mpg");

            File.WriteAllBytes(strAdded, new byte[5]);
            // AutoSync is expected to finish the rescan before it returns; the new file must be
            // found with its 5 bytes.
            Assert.True(Ctrl.AutoSync());
            Assert.Equal(5, Assert.Single(Ctrl.SearchFiles(strDir, "added")).Size);

            File.Delete(strAdded);
            // After the file is deleted on disk, a further AutoSync must drop its record.
            Assert.True(Ctrl.AutoSync());
            Assert.Empty(Ctrl.SearchFiles(strDir, "added"));
        }

        [Fact]
        public void WatchingAloneRecordsCreatedAndRenamedFiles()
        {
            string strDir = CreatedFolder();

            // No explicit sync is called; only the watcher can record this file, so the test
            // polls.
            File.WriteAllBytes(Path.Combine(strDir, "live.flv"), new byte[5]);
            Assert.True(WaitFor(() => Names(Ctrl.SearchFiles(strDir, "live")).SequenceEqual(new[] { "live.flv" })));

            // A move within the watched tree must lead to the old name's record being replaced by
            // the new one.
            File.Move(Path.Combine(strDir, "live.flv"), Path.Combine(strDir, "sub", "renamed.flv"));
            // ".flv" is matched as a keyword inside the file name.
            Assert.True(WaitFor(() => Names(Ctrl.SearchFiles(strDir, ".flv")).SequenceEqual(new[] { "renamed.flv" })));
        }

        private static bool WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (false == condition())
            {
                // Gives up after 10 seconds, checking every 100 ms.
                if (10 < watch.Elapsed.TotalSeconds)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        [Fact]
        public void FileOperationsActOnDiskAndInTheDatabase()
        {
            string strDir = CreatedFolder();
            string strFile = Path.Combine(strDir, "a.mp4");
            string strCopy = Path.Combine(strDir, "sub", "copy.mp4");
            SetTags(strFile, "Halo", "Boss fight");

            Assert.True(Ctrl.CopyFile(strFile, strCopy));
            Assert.True(File.Exists(strCopy));
            // The copy lands under the database folder, so it is recorded with the source's tag.
            Assert.Equal("Halo", Ctrl.GetDbFile(strCopy).GameTag);
            // The target now exists and copying never overwrites, so the second copy fails.
            Assert.False(Ctrl.CopyFile(strFile, strCopy));
            // A source without a record cannot be copied.
            Assert.False(Ctrl.CopyFile(Path.Combine(strDir, "unknown.mp4"), Path.Combine(strDir, "other.mp4")));

            Assert.True(Ctrl.DeleteFile(strFile));
            Assert.False(File.Exists(strFile));
            Assert.Null(Ctrl.GetDbFile(strFile));
            // A second delete fails because the record is already gone.
            Assert.False(Ctrl.DeleteFile(strFile));

            // This removes sub with c.avi and copy.mp4; a.mp4 was deleted above, which leaves
            // b.MP4.
            Assert.True(Ctrl.DeleteDirectory(Path.Combine(strDir, "sub")));
            Assert.False(Directory.Exists(Path.Combine(strDir, "sub")));
            Assert.Equal(new[] { "b.MP4" }, Names(Ctrl.SearchFiles(strDir, "")));
            Assert.Empty(Ctrl.GetSubDirectories(strDir));
        }

        [Fact]
        public void GameTagsAreListedAndRenamedForEveryFile()
        {
            string strDir = CreatedFolder();
            string[] astrFiles = { Path.Combine(strDir, "a.mp4"), Path.Combine(strDir, "b.MP4") };
            SetTags(astrFiles[0], "Halo", null);
            SetTags(astrFiles[1], "Halo", null);

            // Two files set the same name, yet only one tag row exists.
            Assert.Equal(new[] { "Halo" }, Ctrl.GetGameTagList());
            Assert.Equal("Halo", Ctrl.GetGameTagName(Ctrl.GetGameTagID("Halo")));
            // An unrecorded file gives false, and no "Quake" tag is created for it.
            Assert.False(Ctrl.UpdateDbFile(new DbFile { FullPath = Path.Combine(strDir, "unknown.mp4"), GameTag = "Quake" }));

            // No "Doom" exists, so this is a rename, and every Halo file follows it.
            Assert.True(Ctrl.UpdateGameTagInfo("Halo", "Doom"));
            Assert.All(astrFiles, strFile => Assert.Equal("Doom", Ctrl.GetDbFile(strFile).GameTag));
            // The old name is gone, and its ID lookup gives 0.
            Assert.Equal(0, Ctrl.GetGameTagID("Halo"));
            Assert.False(Ctrl.UpdateGameTagInfo("Halo", "Doom"));

            // Renaming into a tag that exists merges the two.
            SetTags(Path.Combine(strDir, "sub", "c.avi"), "Quake", null);
            // "Doom" already exists here, so c.avi's tag is merged into it and "Quake" disappears.
            Assert.True(Ctrl.UpdateGameTagInfo("Quake", "Doom"));
            Assert.Equal("Doom", Ctrl.GetDbFile(Path.Combine(strDir, "sub", "c.avi")).GameTag);
            Assert.Equal(new[] { "Doom" }, Ctrl.GetGameTagList());
        }

        [Fact]
        public void PreUploadTasksComeBackInOrderUntilCleared()
        {
            // The folder's path is not used; only a database to hold the tasks is needed.
            CreatedFolder();
            Ctrl.AddUploadTaskListToDB(new UploadTask { FileName = "a.mp4", Title = "Boss fight", Description = "First try", Tag = "halo", Category = "20" });
            Ctrl.AddUploadTaskListToDB(new UploadTask { FileName = "b.MP4", Title = "Intro" });

            List<UploadTask> listTasks = Ctrl.GetPreUploadTaskListFromDB();
            // The tasks come back in the order they were added.
            Assert.Equal(new[] { "Boss fight", "Intro" }, listTasks.Select(task => task.Title));
            Assert.Equal(new[] { "a.mp4", "First try", "halo", "20" }, new[] { listTasks[0].FileName, listTasks[0].Description, listTasks[0].Tag, listTasks[0].Category });

            Ctrl.ClearUploadTaskListInDB();
            Assert.Empty(Ctrl.GetPreUploadTaskListFromDB());
        }

        [Fact]
        public void RemoveDatabaseKeepsTheVideosUnlessAsked()
        {
            string strKept = CreatedFolder();
            // This name starts with strKept, so removing strKept must not also remove this folder
            // from the list.
            string strLonger = strKept + "-2";
            Directory.CreateDirectory(strLonger);
            Assert.True(Ctrl.CreateDatabase(strLonger));
            Assert.True(Ctrl.RemoveDatabase(strKept));
            Assert.False(File.Exists(strKept + DB_NAME));
            Assert.DoesNotContain(strKept, Ctrl.GetDatabaseDirectories());
            Assert.Contains(strLonger, Ctrl.GetDatabaseDirectories());
            // By default the videos stay on disk after removal.
            Assert.True(File.Exists(Path.Combine(strKept, "a.mp4")));

            string strDeleted = CreatedFolder();
            // With true, the recorded media and the sub folder go too; only the unrecorded
            // note.txt remains.
            Assert.True(Ctrl.RemoveDatabase(strDeleted, true));
            Assert.False(File.Exists(strDeleted + DB_NAME));
            Assert.DoesNotContain(strDeleted, Ctrl.GetDatabaseDirectories());
            Assert.Equal(new[] { "note.txt" }, Directory.GetFileSystemEntries(strDeleted).Select(Path.GetFileName));
        }

        [Fact]
        public void MovedDatabaseStillFindsItsFilesAndCopiesSucceed()
        {
            string strSource = CreatedFolder();
            SetTags(Path.Combine(strSource, "a.mp4"), "Halo", null);
            string strTarget = strSource + "-moved";

            // The database file is moved with the folder. Because it stores relative paths,
            // reopening it at the new place still finds a.mp4 and its tag.
            Assert.True(Ctrl.MoveDatabase(strSource, strTarget));
            Assert.Contains(strTarget, Ctrl.GetDatabaseDirectories());
            Assert.True(Ctrl.CreateDatabase(strTarget));
            Assert.Equal("Halo", Ctrl.GetDbFile(Path.Combine(strTarget, "a.mp4")).GameTag);

            string strCopy = NewFolder();
            // The target is a new fixture folder, and the database file must appear in it.
            Assert.True(Ctrl.CopyDatabase(strTarget, strCopy));
            Assert.True(File.Exists(strCopy + DB_NAME));
        }
    }
}
