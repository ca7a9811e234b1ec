using System.Collections.Generic;

namespace DorteRo.Database
{
    /// <summary>
    /// The database of one recordings folder. Every path it takes may be absolute or relative to
    /// the folder that holds the database file ("\Game1" for "D:\Rec\Game1", "" for "D:\Rec").
    /// </summary>
    public interface IAVerFileSystemDatabase
    {
        /// <returns>The folder's record, or null when the database holds no such folder.</returns>
        DbDirectory GetDbDirectory(string strPath);
        List<DbDirectory> GetSubDirectories(string strParent);
        List<DbFile> GetFiles(string strDirectory);
        /// <returns>The file's record, or null when the database holds no such file.</returns>
        DbFile GetDbFile(string strFullName);

        List<DbFile> Search(DbDirectory dir, string strKeyword);
        /// <param name="nCount">The most files to return, 0 for all.</param>
        /// <param name="listFilters">The extensions to keep, null for all.</param>
        List<DbFile> Search(DbDirectory dir, string strKeyword, string strGameTag, string strSubTag, EnumSearchOrder order, bool bAscendant, int nCount, List<string> listFilters);

        /// <summary>Stores the file's Thumbnail, GameTag and SubTag.</summary>
        bool UpdateFileInfo(DbFile file);
        bool DeleteFile(string strFullName);
        bool DeleteDirectory(string strFullName);
        bool CopyFile(string strSrcFullName, string strDesFullName);

        int GetGameTagID(string strGameTagName);
        string GetGameTagName(int nGameTagID);
        List<string> GetGameTagList();
        bool UpdateGameTagInfo(string strSrcGameTagName, string strDestGameTag);

        List<UploadTask> GetPreUploadTaskListFromDB();
        void AddUploadTaskListToDB(UploadTask task);
        void ClearUploadTaskListInDB();

        /// <summary>
        /// Records the folders and the files found on disk, updating the size and date of known
        /// files, and drops every other folder and file record.
        /// </summary>
        bool SyncRecords(List<string> listDirectories, List<DbFile> listFiles);
    }
}
