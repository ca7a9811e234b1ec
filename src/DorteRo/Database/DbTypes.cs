using System;

namespace DorteRo.Database
{
    public class DbFile
    {
        /// <summary>The name with its extension.</summary>
        public string FileName { get; set; }
        public string FullPath { get; set; }
        public long Size { get; set; }
        /// <summary>The last write time.</summary>
        public DateTime Date { get; set; }
        public string GameTag { get; set; }
        public string SubTag { get; set; }
        public byte[] Thumbnail { get; set; }
    }

    public class DbDirectory
    {
        /// <summary>The path relative to the database folder, "" for that folder.</summary>
        public string Path { get; set; }
    }

    public enum EnumSearchOrder
    {
        Name,
        Date,
        Size,
    }

    public class UploadTask
    {
        /// <summary>The video to upload.</summary>
        public string FileName { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Tag { get; set; }
        public string Category { get; set; }
    }
}
