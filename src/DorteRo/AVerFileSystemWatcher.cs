using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DorteRo.Database;
using InfoTracker;

namespace DorteRo
{
    /// <summary>
    /// Keeps Database in line with strDirectory: a sync on a background thread when StartAutoSync
    /// is called, and again whenever a file or folder under strDirectory is created, deleted or
    /// renamed.
    /// </summary>
    public class AVerFileSystemWatcher
    {
        private object m_objLock = new object();
        private FileSystemWatcher m_fileSystemWatcher = null;
        /// <summary>The folder and database that the next sync brings in line.</summary>
        private string m_strSyncDirectory = null;
        private IAVerFileSystemDatabase m_syncDatabase = null;
        /// <summary>The last sync queued; each waits for the one before it.</summary>
        private Task<bool> m_taskSync = Task.FromResult(true);
        private bool m_bSyncQueued = false;

        public AVerFileSystemWatcher()
        {
            strFileFilters = new List<string> { ".mpg", ".mp4", ".avi", ".m2t", ".ts", ".dat", ".m2v", ".mpeg", ".MOV", ".flv", ".264", ".jpg", ".gif", ".bmp" };
        }

        public string strDirectory { get; set; }

        public IAVerFileSystemDatabase Database { get; set; }

        public List<string> strFileFilters { get; set; }

        public bool IsTargetFile(string strFileName)
        {
            string strExtension = Path.GetExtension(strFileName);
            return strFileFilters.Exists(strFilter => string.Equals(strFilter, strExtension, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Starts a sync of the current strDirectory and Database and watches that folder from now
        /// on instead of the one before.
        /// </summary>
        /// <returns>True when the sync has started.</returns>
        public bool StartAutoSync()
        {
            lock (m_objLock)
            {
                if (null != m_fileSystemWatcher)
                {
                    m_fileSystemWatcher.Dispose();
                    m_fileSystemWatcher = null;
                }
                if ((null == Database) || (false == Directory.Exists(strDirectory)))
                {
                    return false;
                }
                m_strSyncDirectory = strDirectory;
                m_syncDatabase = Database;
                m_fileSystemWatcher = new FileSystemWatcher(strDirectory);
                m_fileSystemWatcher.IncludeSubdirectories = true;
                m_fileSystemWatcher.Created += OnFileSystemChanged;
                m_fileSystemWatcher.Deleted += OnFileSystemChanged;
                m_fileSystemWatcher.Renamed += OnFileSystemChanged;
                m_fileSystemWatcher.EnableRaisingEvents = true;
                QueueSync();
            }
            return true;
        }

        /// <summary>
        /// Blocks until the syncs queued so far are done.
        /// </summary>
        /// <returns>True when the last of them succeeded.</returns>
        public bool WaitSyncFinish()
        {
            Task<bool> taskSync;
            lock (m_objLock)
            {
                taskSync = m_taskSync;
            }
            return taskSync.Result;
        }

        /// <summary>
        /// Other files, such as the database's own file and journal, are left out so that a sync's
        /// writes do not start the next one; a name without an extension may be a folder.
        /// </summary>
        private void OnFileSystemChanged(object sender, FileSystemEventArgs e)
        {
            RenamedEventArgs renamed = e as RenamedEventArgs;
            if ((sender == m_fileSystemWatcher) && (Concerns(e.FullPath) || ((null != renamed) && Concerns(renamed.OldFullPath))))
            {
                QueueSync();
            }
        }

        private bool Concerns(string strPath)
        {
            return ("" == Path.GetExtension(strPath)) || IsTargetFile(strPath);
        }

        /// <summary>
        /// Queues one sync after those running; a sync that is queued and not yet started covers
        /// every change until it starts.
        /// </summary>
        private void QueueSync()
        {
            lock (m_objLock)
            {
                if (false == m_bSyncQueued)
                {
                    m_bSyncQueued = true;
                    m_taskSync = m_taskSync.ContinueWith(task => Sync());
                }
            }
        }

        private bool Sync()
        {
            string strDir;
            IAVerFileSystemDatabase database;
            lock (m_objLock)
            {
                m_bSyncQueued = false;
                strDir = m_strSyncDirectory;
                database = m_syncDatabase;
            }
            try
            {
                List<string> listDirectories = new List<string>(Directory.GetDirectories(strDir, "*", SearchOption.AllDirectories));
                List<DbFile> listFiles = new List<DbFile>();
                foreach (string strFile in Directory.GetFiles(strDir, "*", SearchOption.AllDirectories))
                {
                    if (true == IsTargetFile(strFile))
                    {
                        FileInfo info = new FileInfo(strFile);
                        listFiles.Add(new DbFile { FullPath = strFile, Size = info.Length, Date = info.LastWriteTime });
                    }
                }
                return database.SyncRecords(listDirectories, listFiles);
            }
            catch (Exception expErr)
            {
                CAVerDebug.ExceptionLog(expErr.Message);
                return false;
            }
        }
    }
}
