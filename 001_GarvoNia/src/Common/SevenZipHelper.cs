using System;
using System.IO;
using System.IO.Compression;

namespace GarvoNia.Common
{
    public static class SevenZipHelper
    {
        /// <summary>
        /// Unpacks a zip archive into outDir. A bad archive is logged and leaves no folder.
        /// </summary>
        public static void Extract(string archive, string outDir)
        {
            try
            {
                ZipFile.ExtractToDirectory(archive, outDir);
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite(string.Format("extract {0} fail: {1}", archive, ex.Message));
                try
                {
                    if (Directory.Exists(outDir))
                    {
                        Directory.Delete(outDir, true);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
