namespace MgrControllayer
{
    public class CMgrControllayer
    {
        /// <summary>
        /// The file and the metadata that MetadataEditor writes or reads; strFileType is the
        /// extension, e.g. ".MP4".
        /// </summary>
        public struct MetadataOfFile
        {
            public string strFilePath;
            public string strFileType;
            public string strFileName;
            public string strFileDescription;
            public string strFileComment;
        }
    }
}
