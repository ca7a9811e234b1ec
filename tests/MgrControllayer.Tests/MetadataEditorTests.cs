/*
 * Tests that MetadataEditor writes title, description and comment into a copy of a bundled MP4 and
 * reads them back when the declared type is ".MP4", and that with another type it reports failure
 * and returns empty values. Each test works on its own temporary copy, so the bundled file is
 * never modified.
 */
using System;
using System.IO;
using MgrControllayer;
using Xunit;

namespace MgrControllayer.Tests
{
    public class MetadataEditorTests
    {
        private static CMgrControllayer.MetadataOfFile Metadata(string strFileType)
        {
            // A GUID in "N" form gives each call a distinct name, so tests running in parallel
            // never share a file.
            string strPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mp4");
            // tiny.mp4 must be copied into the build output's TestData folder.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData", "tiny.mp4"), strPath);
            return new CMgrControllayer.MetadataOfFile
            {
                strFilePath = strPath,
                strFileType = strFileType,
                strFileName = "Boss fight",
                strFileDescription = "First try",
                strFileComment = "Recorded live",
            };
        }

        [Fact]
        public void TitleDescriptionAndCommentAreWrittenAndReadBack()
        {
            CMgrControllayer.MetadataOfFile structMF = Metadata(".MP4");

            Assert.True(MetadataEditor.SetFileMetadata(structMF));

            // Only the path and type are set, so the expected values can come only from the file.
            CMgrControllayer.MetadataOfFile structRead = new CMgrControllayer.MetadataOfFile { strFilePath = structMF.strFilePath, strFileType = ".MP4" };
            Assert.Equal("Boss fight", MetadataEditor.GetFileName(structRead));
            Assert.Equal(new[] { "First try" }, MetadataEditor.GetFileDescription(structRead));
            Assert.Equal("Recorded live", MetadataEditor.GetFileComment(structRead));
        }

        [Fact]
        public void AnotherFileTypeIsLeftAlone()
        {
            CMgrControllayer.MetadataOfFile structMF = Metadata(".AVI");

            Assert.False(MetadataEditor.SetFileMetadata(structMF));
            // The content is still an MP4, so these empty results follow from the declared type
            // alone.
            Assert.Equal("", MetadataEditor.GetFileName(structMF));
            Assert.Empty(MetadataEditor.GetFileDescription(structMF));
            Assert.Equal("", MetadataEditor.GetFileComment(structMF));
        }
    }
}
