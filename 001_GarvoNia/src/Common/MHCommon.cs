using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using Microsoft.Win32;

namespace GarvoNia.Common
{
    /// <summary>
    /// Program-wide switches, folders and server addresses.
    /// </summary>
    public static class MHCommon
    {
        private static bool s_isPublished = true;
        private static bool s_needOpen = false;
        private static int s_cpuCores = 0;
        private static int s_cpuMHz = -1;

        /// <summary>
        /// The program's own data folder: settings, wp.ini, the log and *.notify requests.
        /// </summary>
        public static readonly string InitWallPaperTempPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create) + "\\GarvoNia\\";

        /// <summary>
        /// The cache folder inside the data folder: wallpaper files, icons and myhistory.cache.
        /// </summary>
        public static readonly string WallPaperTempPath = InitWallPaperTempPath + "cache\\";

        public static string ResourceVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public static void setIsPublished(bool published)
        {
            s_isPublished = published;
        }

        public static bool GetIsPublished()
        {
            return s_isPublished;
        }

        public static void setNeedOpen(bool needOpen)
        {
            s_needOpen = needOpen;
        }

        public static bool GetNeedOpen()
        {
            return s_needOpen;
        }

        /// <summary>
        /// The "server" key of wp.ini's wallpaper section points every address at another server;
        /// without it the published or the inner host is used.
        /// </summary>
        private static string GetServer()
        {
            string server = Config.Instance().ReadIniString("wallpaper", "server", "", "wp.ini");
            if (server != "")
            {
                return server.TrimEnd('/');
            }
            return s_isPublished ? "https://wallpaper.example" : "http://wallpaper-test.example";
        }

        public static string GetResourceUrl()
        {
            return GetServer() + "/wallpaper/list";
        }

        public static string GetFeedbackUrl()
        {
            return GetServer() + "/wallpaper/feedback";
        }

        public static string GetUpdateInfoUrl()
        {
            return GetServer() + "/wallpaper/updateinfo";
        }

        public static long GetDiskFreeSpace()
        {
            return new DriveInfo(Path.GetPathRoot(WallPaperTempPath)).AvailableFreeSpace;
        }

        public static string GetMacAddress()
        {
            NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            return nic == null ? "" : nic.GetPhysicalAddress().ToString();
        }

        /// <summary>
        /// Reads the number of cores and the speed of the first processor once.
        /// </summary>
        public static void GetCPUInfo()
        {
            if (s_cpuMHz >= 0)
            {
                return;
            }
            s_cpuCores = Environment.ProcessorCount;
            try
            {
                s_cpuMHz = Convert.ToInt32(Registry.GetValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\CentralProcessor\0", "~MHz", 0));
            }
            catch (Exception ex)
            {
                s_cpuMHz = 0;
                LogWriter.LogWrite("read cpu speed fail: " + ex.Message);
            }
            LogWriter.LogWrite(string.Format("cpu cores {0}, {1} MHz", s_cpuCores, s_cpuMHz));
        }

        /// <summary>
        /// Two cores or fewer, or under 2 GHz, counts as a low-end machine.
        /// </summary>
        public static bool isLowEnd()
        {
            GetCPUInfo();
            return s_cpuCores <= 2 || s_cpuMHz < 2000;
        }

        public static void force_close_rendercore()
        {
            foreach (Process process in Process.GetProcessesByName("mhRenderCore"))
            {
                try
                {
                    process.Kill();
                }
                catch (Exception ex)
                {
                    LogWriter.LogWrite("close render core fail: " + ex.Message);
                }
            }
        }
    }
}
