/*
 * Runs the main window of a tray-resident wallpaper app. The constructor checks desktop
 * composition and the cache folder, starts the managers and possibly the renderer, then decides
 * visibility, loads the wallpaper list and asks first-run questions, in that order. The wallpaper
 * list comes from an HTTP post, falls back to a local cache file, and is refreshed by a repeating
 * timer. Closing the window only hides it, while Exit_Click stops rendering and shuts the app
 * down. The m_firstNeedShow flag makes the preview icons load once, and a .notify file appearing
 * or vanishing in the temp folder brings the window up.
 */
using GarvoNia.Common;
using GarvoNia.Dialogs;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace GarvoNia
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WallPaperMainWindow : Window
    {
        MediaTimeline mTimeline = new MediaTimeline();
        public WallPaperMainWindow()
        {
            InitializeComponent();
            // The tray icon is the only way into a hidden start, so it is created now rather than
            // when the window loads. Efficiency mode stays off so the wallpaper is not slowed.
            tx3NotifyIcon.ForceCreate(false);
            // When Init shuts the app down the window stays hidden and nothing else is set up.
            if (!Init())
            {
                Hide();
                return;
            }
            ShowMainWindow();
            // RequestNetData registers a timer and an event receiver, so it follows Init, which
            // calls InitTimer and InitEventMgr.
            RequestNetData();
            AskConfig();
        }

        private bool Init()
        {
            LogWriter.LogWrite("init~");
            //当前是否检查到aero已被关闭，作出提示
            bool aeroEnable = Interfaces.WallpaperRenderInterface.Instance().GetIsAeroEnabled();
            LogWriter.LogWrite(string.Format("aero checked {0}", aeroEnable ? "yes" : "no"));
            if (aeroEnable == false)
            {
                ComMessageBox.Instance().Show("提醒", "梦幻动态桌面需要打开桌面Aero效果才可使用,请您启用 Window Aero主题,并重新启动梦幻动态桌面");
                Interfaces.WallpaperRenderInterface.Instance().ExecuteWinExec("c:\\windows\\system32\\control.exe /name Microsoft.Personalization", 1);
                Application.Current.Shutdown();
                // Shutdown only queues the exit; returning false stops the rest of Init and the
                // constructor's ShowMainWindow, RequestNetData and AskConfig from running.
                return false;
            }

            if (CacheCreate() == false)
            {
                LogWriter.LogWrite("create cache fail, application will exit~");
                Application.Current.Shutdown();
                return false;
            }
            InitFileSystemWatcher();
            LogWriter.LogWrite(string.Format("default is published! you set {0}", MHCommon.GetIsPublished() ? "Published" : "Inner"));
            WallPaperLog.LogStartTime();
            LogWriter.LogWrite("finished RequestData, ready to init PerformanceCounter ");
            PerformanceCounterInstance.Instance().Init();

            SettingDialog.Instance().Init();

            TimerMgr.Instance().InitTimer();
            EventMgr.Instance().InitEventMgr();
            CollectMgr.Instance().Init();
            if (Config.Instance().GetBoolValue("open_render") && !MHCommon.GetNeedOpen())
            {
                RenderMgr.Instance().StartRender();
            }

            MHCommon.GetCPUInfo();
            return true;
        }
        public void ShowMainWindow()
        {
            // m_firstNeedShow is also set when GetNeedOpen caused the show, so RequestNetData
            // loads the preview icons at startup and later opens skip Init_Preview_Icon.
            if (MHCommon.GetNeedOpen() || m_firstNeedShow)
            {
                m_firstNeedShow = true;
                this.Show();
                LogWriter.LogWrite("open show first");
            }
            else
            {
                this.Hide();
            }

            // The recommend tab is selected by default; the disabled button marks the current tab.
            btn_recommend.IsEnabled = false;
            btn_collect.IsEnabled = true;
            tab_recommend.Visibility = Visibility.Visible;
            tab_collect.Visibility = Visibility.Collapsed;
        }
        private void InitFileSystemWatcher()
        {
            try
            {
                LogWriter.LogWrite(" start to init FileSystemWatcher");
                string path = MHCommon.InitWallPaperTempPath;
                //创建
                m_watcher = new FileSystemWatcher(path);
                //设置监视的框架所有变更类型  
                m_watcher.NotifyFilter = NotifyFilters.LastAccess | NotifyFilters.LastWrite
                     | NotifyFilters.FileName | NotifyFilters.DirectoryName
                     | NotifyFilters.Attributes | NotifyFilters.LastAccess
                     | NotifyFilters.CreationTime;

                //创建通用处理程序
                m_watcher.Created += new FileSystemEventHandler(OnChanged);
                // Created and Deleted share one handler, so both adding and removing a matching
                // file show the window.
                m_watcher.Deleted += new FileSystemEventHandler(OnChanged);

                //设置监视文件类型
                m_watcher.Filter = "*.notify";
                //开启监视
                m_watcher.EnableRaisingEvents = true;
                // Show is wrapped in a delegate so it can be queued on the UI thread from the
                // watcher's callback; the timer is created on the UI thread and only its
                // Dispatcher is used here.
                m_NotifyOpenWallpaper = new NotifyToOpenWallPaper(Show);
                m_NotifyOpenWallpaperTimer = new DispatcherTimer();
            }
            catch
            {
                LogWriter.LogWrite(" failed to init FileSystemWatcher");
            }
        }

        //更新notifyfile文件所在的目录  
        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            // Watcher events are raised off the UI thread, so Show is queued on the window's
            // Dispatcher with BeginInvoke rather than called directly.
            m_NotifyOpenWallpaperTimer.Dispatcher.BeginInvoke(m_NotifyOpenWallpaper, null);
        }

        private void CheckUpdateVersion()
        {
        }

        private void DragMoveWindow(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Close_btn_Click(object sender, RoutedEventArgs e)
        {
            // This only hides the windows; the tray icon and rendering keep running.
            Hide();
            SettingDialog.Instance().Hide();    
            
        }

        private void Min_btn_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }



        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            RenderMgr.Instance().StopRender();
            LogWriter.LogWrite("app closing, save config,log exit time");
            Application.Current.Shutdown();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps the window object alive and hides it, so the title-bar
            // close acts like Close_btn_Click without hiding the settings dialog.
            e.Cancel = true;
            Hide();
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
        }

        private void on_system_sessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Locking pauses the native wallpaper and unlocking resumes it; other switch reasons
            // are ignored. SetPause does nothing if no wallpaper has been created.
            if (e.Reason == SessionSwitchReason.SessionLock)
            {
                LogWriter.LogWrite("SessionLock");
                Interfaces.WallpaperRenderInterface.Instance().SetPause(true);
            }
            else if (e.Reason == SessionSwitchReason.SessionUnlock)
            {
                LogWriter.LogWrite("SessionUnlock");
                Interfaces.WallpaperRenderInterface.Instance().SetPause(false);
            }
        }

        private void on_click_muRecommend(object sender, RoutedEventArgs e)
        {
            this.Show();
            this.Activate();
            if (!m_firstNeedShow)
            {
                m_firstNeedShow = true;
                tab_recommend.Init_Preview_Icon();
            }
            btn_recommend.IsEnabled = false;
            btn_collect.IsEnabled = true;
            tab_recommend.Visibility = Visibility.Visible;
            tab_collect.Visibility = Visibility.Collapsed;
        }

        private void on_click_muCollect(object sender, RoutedEventArgs e)
        {
            this.Show();
            this.Activate();
            if (!m_firstNeedShow)
            {
                m_firstNeedShow = true;
                tab_recommend.Init_Preview_Icon();
            }
            btn_recommend.IsEnabled = true;
            btn_collect.IsEnabled = false;
            tab_recommend.Visibility = Visibility.Collapsed;
            tab_collect.Visibility = Visibility.Visible;
        }

        private void on_click_muNext(object sender, RoutedEventArgs e)
        {
            string currentID = RenderMgr.Instance().getRender();
            if (string.IsNullOrEmpty(currentID))
                return;
            if (CollectMgr.Instance().IsCollected(currentID))
            {
                // Collected items come first, followed by recommended ones; Union keeps the first
                // of any items that compare equal.
                List<WallPaperItem> list = CollectMgr.Instance().GetAllItem().Union(RecommendMgr.Instance().GetAllItem()).ToList();
                int current_index = 0;
                // The loop keeps the last matching index; if no item matches, current_index stays
                // 0 and the item at (0 + 1) % Count is rendered.
                for (int i = 0; i < list.Count; ++i)
                {
                    if (list[i].id == currentID)
                    {
                        current_index = i;
                    }
                }
                // Modulo wraps past the end: with 4 items and the current one at index 3, (3 + 1)
                // % 4 selects index 0.
                WallPaperItem needrender = list[(current_index + 1) % list.Count];
                RenderMgr.Instance().Render(needrender, false);
            }
            else
            {
                // Wallpapers outside the collection move through the recommended list alone, and a
                // null next item wraps to the first.
                var next_item = RecommendMgr.Instance().GetNext(currentID);
                if (next_item == null)
                    next_item = RecommendMgr.Instance().GetFirst();
                RenderMgr.Instance().Render(next_item, false);
            }
        }

        private void on_click_muPrv(object sender, RoutedEventArgs e)
        {
            string currentID = RenderMgr.Instance().getRender();
            if (string.IsNullOrEmpty(currentID))
                return;
            if (CollectMgr.Instance().IsCollected(currentID))
            {
                List<WallPaperItem> list = CollectMgr.Instance().GetAllItem().Union(RecommendMgr.Instance().GetAllItem()).ToList();
                int current_index = 0;
                for (int i = 0; i < list.Count; ++i)
                {
                    if (list[i].id == currentID)
                    {
                        current_index = i;
                    }
                }
                // Adding Count before subtracting keeps the value non-negative: with 4 items and
                // the current one at index 0, (0 + 4 - 1) % 4 selects index 3.
                WallPaperItem needrender = list[(current_index + list.Count - 1) % list.Count];
                RenderMgr.Instance().Render(needrender, false);
            }
            else
            {
                // A null previous item wraps to the last recommended wallpaper.
                var prv_item = RecommendMgr.Instance().GetPrv(currentID);
                if (prv_item == null)
                    prv_item = RecommendMgr.Instance().GetLast();
                RenderMgr.Instance().Render(prv_item, false);
            }
        }

        private void on_click_muSuggestion(object sender, RoutedEventArgs e)
        {
            SuggestionDialog.Instance().ShowMainWindow();
        }

        private void on_click_muUpdateInfo(object sender, RoutedEventArgs e)
        {
            UpdateInfoDialog.Instance().Show();
        }

        private void on_click_muProtocol(object sender, RoutedEventArgs e)
        {
            PolicyDialog.Instance().ShowProtocol();
        }

        private void on_click_muPrivacy(object sender, RoutedEventArgs e)
        {
            PolicyDialog.Instance().ShowPrivacy();
        }

        private void on_click_muChildrenProtect(object sender, RoutedEventArgs e)
        {
            PolicyDialog.Instance().ShowChildrenProtect();
        }

        private void Setting_btn_Click(object sender, RoutedEventArgs e)
        {
            SettingDialog.Instance().ShowDialog();
            SettingDialog.Instance().Activate();
        }

        private void Tx3NotifyIcon_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            this.Show();
            this.Activate();
            // The first show from the tray or a menu loads the preview icons once; RequestNetData
            // does this instead when the window was already shown at startup.
            if (!m_firstNeedShow)
            {
                m_firstNeedShow = true;
                tab_recommend.Init_Preview_Icon();
            }
        }

        private void Btn_recommend_Click(object sender, RoutedEventArgs e)
        {
            btn_recommend.IsEnabled = false;
            btn_collect.IsEnabled = true;
            tab_recommend.Visibility = Visibility.Visible;
            tab_collect.Visibility = Visibility.Collapsed;
        }

        private void Btn_collect_Click(object sender, RoutedEventArgs e)
        {
            btn_recommend.IsEnabled = true;
            btn_collect.IsEnabled = false;

            tab_recommend.Visibility = Visibility.Collapsed;
            tab_collect.Visibility = Visibility.Visible;
        }

        bool CacheCreate()
        {
            // A failure to create the folder shows a message and returns false, after which Init
            // logs and shuts the application down.
            try
            {
                if (!Directory.Exists(MHCommon.WallPaperTempPath))
                {
                    Directory.CreateDirectory(MHCommon.WallPaperTempPath);
                }
            }
            catch (System.Exception)
            {
                ComMessageBox.Instance().Show("提醒", "文件权限写入异常，程序退出");
                return false;
            }
            return true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // PresentationSource is only available once the window has an HWND, so the nulls are
            // checked before forcing software rendering for this window.
            var hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            if (hwndSource != null)
            {
                var hwndTarget = hwndSource.CompositionTarget;
                if (hwndTarget != null)
                {
                    hwndTarget.RenderMode = RenderMode.SoftwareOnly;
                }
            }
        }
        private void RequestNetData()
        {
            // The body is built by hand as {"tags":"[]","version":"<ResourceVersion>"}; tags is
            // sent as the string "[]", not as a JSON array.
            string jsonStrPara = "\"tags\":\"[]\",";
            jsonStrPara += string.Format("\"version\":\"{0}\"", MHCommon.ResourceVersion);
            jsonStrPara = "{" + jsonStrPara + "}";

            LogWriter.LogWrite(String.Format("RequestNetData\n adress:{0} args:{1}", MHCommon.GetResourceUrl(), jsonStrPara));
            string result = String.Empty;
            WallPaperInfos getInfos = null;
            WallPaperInfos cacheInfos = null;
            // myhistory.cache holds a previous response body, used when the server cannot be
            // reached or returns an empty list.
            string cache_file_name = MHCommon.WallPaperTempPath + "myhistory.cache";
            try
            {
                result = HttpPostHelper.Post(MHCommon.GetResourceUrl(), jsonStrPara);
                getInfos = JsonConvert.DeserializeObject<WallPaperInfos>(result);
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite("post or deserialize data fail~ ");
                getInfos = null;
            }
            // A failed post, a body that cannot be parsed and an empty result list all fall back
            // to the cache file.
            if (getInfos == null || getInfos.result.Count == 0)
            {

                LogWriter.LogWrite("request data fail~ ");
                try
                {
                    result = File.ReadAllText(cache_file_name);
                    getInfos = JsonConvert.DeserializeObject<WallPaperInfos>(result);
                }
                catch (Exception ex)
                {
                    getInfos = null;
                }
                // If the cache is also missing or empty, a message is shown and getInfos may still
                // be null when passed to NewInit.
                if (getInfos == null || getInfos.result.Count == 0)
                {
                    ComMessageBox.Instance().Show("提醒", "服务器数据异常");
                }
            }
            else
            {
                try
                {
                    // The previous cached list is read only after a successful post and goes to
                    // NewInit as its second argument; a missing or unreadable cache leaves
                    // cacheInfos null.
                    cacheInfos = JsonConvert.DeserializeObject<WallPaperInfos>(File.ReadAllText(cache_file_name));
                }
                catch (Exception ex)
                {
                }
                // The cache is rewritten only when DOWNLOADED_NEW fires, not right after the post.
                // The lambda captures the local result, so after an hourly refresh it writes the
                // newest body rather than the startup one.
                EventMgr.Instance().register_event_recver("DOWNLOADED_NEW", () =>
                {
                    File.WriteAllText(cache_file_name, result);
                }, true);
            }
            RecommendMgr.Instance().NewInit(getInfos, cacheInfos);

            // Refreshes every hour (3,600,000 ms); the -1 count repeats without end. A failed
            // refresh keeps the current list.
            TimerMgr.Instance().regist_timer(() =>
            {
                string _result = String.Empty;
                WallPaperInfos _getInfos = null;
                try
                {
                    _result = HttpPostHelper.Post(MHCommon.GetResourceUrl(), jsonStrPara);
                    _getInfos = JsonConvert.DeserializeObject<WallPaperInfos>(_result);
                }
                catch (Exception ex)
                {
                    _getInfos = null;
                }
                // Unlike the startup path, an empty result list is accepted here; the old list
                // goes to NewInit as its second argument before getInfos moves on.
                if (_getInfos != null)
                {
                    result = _result;
                    RecommendMgr.Instance().NewInit(_getInfos, getInfos);
                    getInfos = _getInfos;
                }
            }, 3600000.0, -1);
            tab_recommend.Init_Preview_Info();
            tab_collect.InitCollectInfo();

            if (m_firstNeedShow)
                tab_recommend.Init_Preview_Icon();

            // SessionSwitch is a static event, and RequestNetData runs once from the constructor,
            // so the handler is subscribed once.
            SystemEvents.SessionSwitch += new SessionSwitchEventHandler(on_system_sessionSwitch);
        }

        private void AskConfig()
        {
            // The startup question is asked only when first_open is set and the machine is judged
            // low-end; first_open is cleared only inside the answer callback, so it stays set
            // otherwise.
            if (Config.Instance().GetBoolValue("first_open") && MHCommon.isLowEnd())
            {
                ComMessageBox.Instance().Show("开机自启动", (msg) =>
                {
                    if (!msg)
                    {
                        Config.Instance().SetBoolValue("startup", true);
                    }
                    else
                    {
                        Config.Instance().SetBoolValue("startup", false);
                    }
                    SettingDialog.Instance().Init();
                    Config.Instance().SetBoolValue("first_open", false);
                });
            }
            else if (CollectMgr.Instance().CollectNumber() >= 5 && MHCommon.GetDiskFreeSpace() < 500 * 1024 * 1024L)
            {
                // Shown when at least 5 wallpapers are collected and free space is under 500 *
                // 1024 * 1024 = 524,288,000 bytes; being an else branch, it is skipped whenever
                // the startup question is asked.
                ComMessageBox.Instance().Show("空间不足", "磁盘空间紧张，请注意清理过期文件哦~");
            }
        }

        /// <summary>
        /// Matches Show's signature so the window can be shown through the Dispatcher.
        /// </summary>
        private delegate void NotifyToOpenWallPaper();
        /// <summary>
        /// Set once the window has been shown or opened; it gates the one-time Init_Preview_Icon
        /// call.
        /// </summary>
        bool m_firstNeedShow = false;

        Components.PaperItemBase m_currentShowItem;
        System.IO.FileSystemWatcher m_watcher;
        NotifyToOpenWallPaper m_NotifyOpenWallpaper;
        DispatcherTimer m_NotifyOpenWallpaperTimer;
    }
}
