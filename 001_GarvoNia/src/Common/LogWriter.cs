using System;
using System.IO;

namespace GarvoNia.Common
{
    /// <summary>
    /// Appends timed lines to log.txt in the data folder. Safe from any thread and never throws.
    /// </summary>
    public static class LogWriter
    {
        private static readonly object s_lock = new object();

        public static void LogWrite(string msg)
        {
            try
            {
                lock (s_lock)
                {
                    Directory.CreateDirectory(MHCommon.InitWallPaperTempPath);
                    File.AppendAllText(MHCommon.InitWallPaperTempPath + "log.txt", string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}\r\n", DateTime.Now, msg));
                }
            }
            catch
            {
            }
        }
    }
}
