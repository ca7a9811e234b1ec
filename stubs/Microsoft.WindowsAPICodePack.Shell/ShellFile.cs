// STAND-IN: a small replacement for the Windows API Code Pack's Shell library, which no registry
// serves here. It stands for the Windows Shell's thumbnail renderer with only the members that
// MgrControllayer calls: the large thumbnail is the file's own picture decoded with WPF's
// BitmapFrame, so it works for a still picture; a video needs the real Shell. WPF does not run
// under Mono, so this is built, not run, here.
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellFile : IDisposable
    {
        private ShellFile(string strPath)
        {
            Thumbnail = new ShellThumbnail(strPath);
        }

        public static ShellFile FromFilePath(string path)
        {
            return new ShellFile(path);
        }

        public ShellThumbnail Thumbnail
        {
            get;
            private set;
        }

        public void Dispose()
        {
        }
    }

    public class ShellThumbnail
    {
        private string m_strPath;

        internal ShellThumbnail(string strPath)
        {
            m_strPath = strPath;
        }

        public BitmapSource LargeBitmapSource
        {
            get
            {
                using (FileStream stream = File.OpenRead(m_strPath))
                {
                    return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }
            }
        }
    }
}
