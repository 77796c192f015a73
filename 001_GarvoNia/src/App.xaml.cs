/*
 * Handles application start and exit. A named mutex keeps a single instance running, and
 * command-line arguments set shared flags. A process without administrator rights relaunches
 * itself with the "runas" verb. A value in wp.ini records whether that relaunch was already tried,
 * so a second non-elevated start does not loop: it removes the per-user Run registry entry, turns
 * off the startup setting and shows a message whose callback ends the process. On exit,
 * configuration is closed and collected data saved before the render core is force-closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace GarvoNia
{
    using Common;
    using Microsoft.Win32;
    using System.Diagnostics;
    using System.Reflection;
    using System.Security.Principal;
    using GarvoNia.Dialogs;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Created with initial ownership in the startup handler and held in a static field for the
        /// life of the process. It is released only just before a self-relaunch.
        /// </summary>
        static Mutex mutex;

        public App()
        {
            Startup += new StartupEventHandler(App_startup);
            Exit += new ExitEventHandler(this.App_Shutdown);
        }
        
        void App_startup(object sender, StartupEventArgs e)
        {
            LogWriter.LogWrite("start up");

            // Any argument at all switches the published flag off, not only a particular one.
            if (e.Args.Length >= 1)
            {
                MHCommon.setIsPublished(false);
            }

            bool flag;
            // flag (createdNew) is false when another process already owns this name, so this
            // instance exits at once.
            mutex = new Mutex(true, @"singlton_garvonia", out flag);
            if (!flag)
            {
                LogWriter.LogWrite("all ready start an instance~");
                Current.Shutdown();
                Environment.Exit(0);         //实现单例运行。 防止重复启动应用程序
                return;
            }
            if (e.Args.Contains("open"))
            {
                MHCommon.setNeedOpen(true);
                LogWriter.LogWrite("setNeedOpen(true)");
            }
            else
            {
                MHCommon.setNeedOpen(false);
                LogWriter.LogWrite("setNeedOpen(false)");
            }

            WindowsIdentity wi = WindowsIdentity.GetCurrent();
            WindowsPrincipal wp = new WindowsPrincipal(wi);

            // 获取是否是有管理员权限执行
            bool bAdmin = wp.IsInRole(WindowsBuiltInRole.Administrator);

            // The wp.ini value works as a two-state marker. "0" means no relaunch has been tried
            // yet, so this process writes "1" and relaunches elevated. "1" means this is the
            // relaunched process and it is still not elevated, so it resets the value to "0" and
            // falls back.
            if (!bAdmin)
            {
                // 再次启动标记 1，表示已重启过当前进程
                // 在最新启动的进程中，修改成 0
                if (Config.Instance().ReadIniString("wallpaper", "administrator", "0", "wp.ini") == "0")
                {
                    LogWriter.LogWrite(string.Format("current shut down~ {0}", Process.GetCurrentProcess().Id));
                    Config.Instance().WriteIniString("wallpaper", "administrator", "1", "wp.ini");
                    // Released before starting the new process; otherwise the new process would
                    // find the mutex taken and quit as a duplicate.
                    mutex.ReleaseMutex();
                    Application.Current.Shutdown();

                    // 重启自身
                    ProcessStartInfo proc = new ProcessStartInfo();
                    proc.FileName = Assembly.GetExecutingAssembly().Location;
                    proc.Verb = "runas";

                    if (e.Args.Length >= 1)
                    {
                        string args = "";
                        // Each argument gets a leading space, e.g. open and x become " open x".
                        foreach (var item in e.Args)
                        {
                            args += " " + item;
                        }
                        LogWriter.LogWrite("args: " + args);
                        proc.Arguments = args;
                    }



                    try
                    {
                        // If the elevation prompt is declined, Start throws Win32Exception. The
                        // marker stays "1" and this process still exits, so the next non-elevated
                        // start takes the fallback branch.
                        Process.Start(proc);
                    }
                    catch (System.ComponentModel.Win32Exception ex)
                    {
                        LogWriter.LogWrite("restart as administrator fail: " + ex.Message);
                    }

                    Environment.Exit(0);
                }
                else
                {

                    // 如果再次重启，标记还是1，说明我们已经重启过了，将标记修改为 0 。
                    Config.Instance().WriteIniString("wallpaper", "administrator", "0", "wp.ini");
                    LogWriter.LogWrite(string.Format("still run not as administrator~ {0}", Process.GetCurrentProcess().Id));

                    try
                    {
                        // Returning here also skips turning off the startup setting and showing
                        // the message box.
                        if (!File.Exists(Process.GetCurrentProcess().MainModule.FileName))
                        {
                            return;
                        }

                        RegistryKey tRegKey = Registry.CurrentUser;
                        RegistryKey tRegSubKey = tRegKey.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);

                        if (tRegSubKey == null)
                        {
                            tRegSubKey = tRegKey.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
                        }

                        // Deleting this Run value stops Windows from launching the program at user
                        // logon.
                        if (tRegSubKey.GetValue("mh_WallPaperSartup") != null)
                        {
                            tRegSubKey.DeleteValue("mh_WallPaperSartup", false);
                        }

                        tRegSubKey.Close();

                        tRegKey.Close();
                    }
                    catch
                    {
                    }

                    Config.Instance().SetBoolValue("startup", false);
                    // On this path, shutdown and exit happen inside the callback, so the process
                    // ends only when that callback runs.
                    ComMessageBox.Instance().Show("提醒", "暂不支持梦幻动态桌面，请检查系统配置。", () => {
                        Current.Shutdown();
                        Environment.Exit(0);
                    });
                }
            }
            else
            {
                Config.Instance().WriteIniString("wallpaper", "administrator", "0", "wp.ini");
            }

            LogWriter.LogWrite(string.Format("run as administrator~ {0}", Process.GetCurrentProcess().Id));
        }

        void App_Shutdown(object sender, ExitEventArgs e)
        {
            Config.Instance().ConfigClose();
            CollectMgr.Instance().SaveCollect(false);
            MHCommon.force_close_rendercore();
        }

    }
}
