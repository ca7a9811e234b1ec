using System.Diagnostics;

namespace InfoTracker
{
    /// <summary>
    /// Debug log of the control layer, written through System.Diagnostics.Trace.
    /// </summary>
    public static class CAVerDebug
    {
        /// <summary>
        /// Formats only when arguments are given, so a raw string holding '{' is logged as it is.
        /// </summary>
        public static void Log(string strFormat, params object[] args)
        {
            Trace.WriteLine((0 == args.Length) ? strFormat : string.Format(strFormat, args));
        }

        public static void ExceptionLog(string strMessage)
        {
            Trace.WriteLine("Exception: " + strMessage);
        }
    }
}
