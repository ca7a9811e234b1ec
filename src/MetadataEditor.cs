using TagLib;
using TagLib.Mpeg4;
using File = TagLib.File;

namespace MgrControllayer
{
    public sealed class MetadataEditor
    {
        /// <summary>
        /// Four-character MP4 atom name under which the description is stored in the Apple tag.
        /// </summary>
        private static ReadOnlyByteVector BOXTYPE_LDES = "ldes";
        public static bool SetFileMetadata(CMgrControllayer.MetadataOfFile structMF)
        {
            //Fill metadata to mp4 file
            //Support file format: MP4
            //Support metadata fields: Title, Description, Comment
            if (".MP4" == structMF.strFileType)
            {
                using (File file = TagLib.File.Create(structMF.strFilePath))
                {
                    file.Tag.Title = structMF.strFileName;

                    // The cast assumes the file is MP4; TagLib#'s GetTag with no create flag may
                    // return null if the file has no Apple tag.
                    TagLib.Mpeg4.AppleTag tagMeta = (TagLib.Mpeg4.AppleTag)file.GetTag(TagTypes.Apple);
                    // Data box flag 1 marks the payload as UTF-8 text, which matches the encoding used
                    // to build the bytes.
                    TagLib.Mpeg4.AppleDataBox filedatabox = new TagLib.Mpeg4.AppleDataBox(ByteVector.FromString(structMF.strFileDescription, StringType.UTF8), 1);
                    tagMeta.SetData(BOXTYPE_LDES, new TagLib.Mpeg4.AppleDataBox[] { filedatabox });
                    file.Tag.Comment = structMF.strFileComment;

                    // Title, description and comment are written in one save; the file is disposed
                    // even when it throws.
                    file.Save();
                }

                return true;
            }
            
            return false;
        }

        public static string GetFileName(CMgrControllayer.MetadataOfFile structMF)
        {
            string strName = "";
            //Get Title filed value from mp4 file
            if (".MP4" == structMF.strFileType)
            {
                // Opened only for reading and disposed once the title is read.
                using (File file = TagLib.File.Create(structMF.strFilePath))
                {
                    strName = file.Tag.Title;
                }
            }

            return strName;
        }

        public static string[] GetFileDescription(CMgrControllayer.MetadataOfFile structMF)
        {
            string[] strDescription = new string[0];
            //Get Description filed value from mp4 file
            if (".MP4" == structMF.strFileType)
            {
                using (File file = TagLib.File.Create(structMF.strFilePath))
                {
                    TagLib.Mpeg4.AppleTag tagMeta = (TagLib.Mpeg4.AppleTag)file.GetTag(TagTypes.Apple);
                    // Returns every text value stored under the description atom, so several
                    // descriptions can come back.
                    strDescription = tagMeta.GetText(BOXTYPE_LDES);
                }
            }

            return strDescription;
        }

        public static string GetFileComment(CMgrControllayer.MetadataOfFile structMF)
        {
            string strComment = "";
            //Get Comment filed value from mp4 file
            if (".MP4" == structMF.strFileType)
            {
                using (File file = TagLib.File.Create(structMF.strFilePath))
                {
                    strComment = file.Tag.Comment;
                }
            }

            return strComment;
        }
    }
}
