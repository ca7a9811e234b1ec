/*
 * Console example for the database and metadata layers. Given two arguments, it creates or opens
 * the database of a folder through CDatabaseController.Singleton, prints every database folder the
 * controller knows, and prints the files under that folder whose names hold the keyword. Given
 * four arguments, it writes a title, description and comment into one MP4 through MetadataEditor
 * and reads each of them back. Any other argument count prints the usage and exits with code 2.
 */
using System;
using DorteRo.Database;
using MgrControllayer;

namespace MgrControllayer.Example
{
    /// <summary>
    /// Usage: Example.exe FOLDER KEYWORD
    ///    or: Example.exe FILE.mp4 TITLE DESCRIPTION COMMENT
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Folder-and-keyword form: args[0] is the folder and args[1] the keyword.
            if (2 == args.Length)
            {
                CDatabaseController controller = CDatabaseController.Singleton;
                // Prints the boolean result; the listing below runs even when it is false.
                Console.WriteLine("CreateDatabase: {0}", controller.CreateDatabase(args[0]));
                Console.WriteLine("Database folders:");
                foreach (string strDir in controller.GetDatabaseDirectories())
                {
                    Console.WriteLine("  " + strDir);
                }
                Console.WriteLine("Files matching \"{0}\":", args[1]);
                // An empty keyword matches every recorded file under the folder, sub-folders
                // included.
                foreach (DbFile file in controller.SearchFiles(args[0], args[1]))
                {
                    Console.WriteLine("  {0} ({1} bytes)", file.FileName, file.Size);
                }
                return 0;
            }
            if (4 == args.Length)
            {
                // strFileType is set to ".MP4" whatever extension args[0] really has.
                CMgrControllayer.MetadataOfFile structMF = new CMgrControllayer.MetadataOfFile
                {
                    strFilePath = args[0],
                    strFileType = ".MP4",
                    strFileName = args[1],
                    strFileDescription = args[2],
                    strFileComment = args[3],
                };
                Console.WriteLine("SetFileMetadata: {0}", MetadataEditor.SetFileMetadata(structMF));
                Console.WriteLine("Title: " + MetadataEditor.GetFileName(structMF));
                // The description comes back as several values, which are joined with " | " for
                // one line.
                Console.WriteLine("Description: " + string.Join(" | ", MetadataEditor.GetFileDescription(structMF)));
                Console.WriteLine("Comment: " + MetadataEditor.GetFileComment(structMF));
                return 0;
            }
            Console.Error.WriteLine("usage: FOLDER KEYWORD | FILE.mp4 TITLE DESCRIPTION COMMENT");
            // Exit code 2 tells a usage error apart from the 0 of both forms.
            return 2;
        }
    }
}
