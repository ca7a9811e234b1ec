using DorteRo.Database;

namespace DorteRo
{
    public static class AVerFileSystemDatabaseFactory
    {
        /// <summary>
        /// Opens the database file, creating it and its tables when they are missing.
        /// </summary>
        public static IAVerFileSystemDatabase CreateInstance(string strDbFile)
        {
            return new AVerFileSystemDatabase(strDbFile);
        }
    }
}
