/*
 * Shows one wallpaper card and moves it through download, set-as-desktop and current-desktop
 * states. The constructor caches or fetches the card's icon, picks a wallpaper URL and local file
 * path, and chooses the first button state from what is already on disk. A button click goes
 * through DownOrSetWallPaper, which either starts a download or applies the wallpaper. HttpHelper
 * callbacks report progress and completion, and completion moves the card to SetAsDesktop.
 * SetWallPaperResource unpacks zip resources to a folder, hands the path to the renderer and, on
 * success, records the choice in Config.
 */
using GarvoNia.Common;
using GarvoNia.Dialogs;
using GarvoNia.Interfaces;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GarvoNia.Components
{
    /// <summary>
    /// Interaction logic for PaperItemStatic.xaml
    /// </summary>
    public partial class PaperItemStatic : PaperItemBase
    {
        /// <summary>
        /// Local file the wallpaper is downloaded to: the temp folder, the URL's file name and an
        /// extension taken from the MIME type.
        /// </summary>
        private string m_absPathLocal = string.Empty;
        /// <summary>
        /// Remote URL chosen from resource_url, in the order 1080P, other, 2K. It is also the value
        /// saved to Config once the wallpaper is applied.
        /// </summary>
        private string m_wallPaperResUrl = string.Empty;
        /// <summary>
        /// Cached icon path, kept so that DownLoadWallPaperComplete can fetch the icon again if it
        /// is still missing.
        /// </summary>
        private string m_absIcnPathLocal = string.Empty;
        /// <summary>
        /// The card's states. DownLoading has no matching control, so in that state the download
        /// button, the set button and the current-desktop marker are all hidden.
        /// </summary>
        enum BUTTON_TEXT_INDEX
        {
            DownLoadRes,
            SetAsDesktop,
            DownLoading,
            CurrentDesktop
        }

        public PaperItemStatic(WallPaperProperty pro) : base(pro)
        {
            InitializeComponent();
            InitPaperItemProperty();
        }

        private void InitPaperItemProperty()
        {
            if (null == myProperty)
            {
                return;
            }

            string tmpIcnPath = MHCommon.WallPaperTempPath + @"icon\";
            if (!Directory.Exists(tmpIcnPath))
            {
                Directory.CreateDirectory(tmpIcnPath);
            }
            string iconPath = string.Empty;
            // If there is no "small" key, iconPath becomes null and the card shows no icon.
            myProperty.resource_url.TryGetValue("small", out iconPath);
            // The cache name is the URL's file name plus ".png", so the same icon URL always maps
            // to the same cached file.
            string fileName = Path.GetFileName(iconPath);
            m_absIcnPathLocal = tmpIcnPath + fileName + ".png";
            if (File.Exists(m_absIcnPathLocal))           //local cache
            {
                iconPath = m_absIcnPathLocal;
            }
            else
            {
                // On a cache miss the brush below still loads from the remote URL, and the
                // download only fills the cache for later.
                var httpHelpIcon = new HttpHelper(iconPath, m_absIcnPathLocal);
                httpHelpIcon.init();
                httpHelpIcon.DownLoadStart();
            }
            if (iconPath != null)
            {
                BitmapImage bitmapIcon = new BitmapImage(new Uri(iconPath));
                ImageBrush brush = new ImageBrush();
                brush.ImageSource = bitmapIcon;
                paper_image.Background = brush;
            }

            m_wallPaperResUrl = string.Empty;
            myProperty.resource_url.TryGetValue("1080P", out m_wallPaperResUrl);

            // TryGetValue leaves the out value null when a key is absent, so each null check falls
            // through to the next resolution.
            if (m_wallPaperResUrl == null)
            {
                myProperty.resource_url.TryGetValue("other", out m_wallPaperResUrl);
            }
            if (m_wallPaperResUrl == null)
            {
                myProperty.resource_url.TryGetValue("2K", out m_wallPaperResUrl);
            }
            // With none of the three keys present the card keeps its initial DownLoadRes state and
            // the name label is never set.
            if (null == m_wallPaperResUrl)
                return;

            string fileNameWallpaper = Path.GetFileName(m_wallPaperResUrl);
            string mimeStr = string.Empty;
            // Turns the MIME type into an extension, for example "video/mp4; codecs=x" becomes
            // ".mp4; codecs=x" and then ".mp4" once everything from the semicolon on is cut. A
            // type outside these three families gives an empty extension.
            if (myProperty.mime.Contains("image/"))
            {
                mimeStr = myProperty.mime.Replace("image/", ".");
            }
            else if (myProperty.mime.Contains("video/"))
            {
                mimeStr = myProperty.mime.Replace("video/", ".");
            }
            else if (myProperty.mime.Contains("application/"))
            {
                mimeStr = myProperty.mime.Replace("application/", ".");
            }

            int indexStr = mimeStr.IndexOf(";");
            if (indexStr >= 0)
            {
                mimeStr = mimeStr.Substring(0, indexStr);
            }
            m_absPathLocal = MHCommon.WallPaperTempPath + fileNameWallpaper + mimeStr;

            // A download is saved with the MIME extension, and a zip unpacks to a folder with no
            // extension, so the resource exists if either is there.
            string local_path = MHCommon.WallPaperTempPath + fileNameWallpaper;

            if (CheckResourceExist(local_path) || File.Exists(m_absPathLocal))
            {
                setDwnSetBtnHideState(BUTTON_TEXT_INDEX.SetAsDesktop);
            }
            else
            {
                setDwnSetBtnHideState(BUTTON_TEXT_INDEX.DownLoadRes);
            }

            paper_name.Content = myProperty.wp_name;
        }

        private bool m_downLoadClickedOnce = false;
        /// <summary>
        /// Clicks land here after the state has been forced. The flag ignores repeated download
        /// clicks until DownLoadWallPaperComplete clears it.
        /// </summary>
        private void DownOrSetWallPaper()
        {
            if (BUTTON_TEXT_INDEX.DownLoadRes == current_state)
            {
                if (m_downLoadClickedOnce)
                {
                    return;
                }

                StartDownLoadWallPaper();
                m_downLoadClickedOnce = true;
            }
            else if (BUTTON_TEXT_INDEX.SetAsDesktop == current_state)
            {
                SetWallPaperResource();
            }
        }

        /// <summary>
        /// Public entry point that does not use the click flag. In SetAsDesktop it applies the
        /// wallpaper, in DownLoadRes it starts the download, and in any other state it does
        /// nothing.
        /// </summary>
        public override void StartDownLoadWallPaper()
        {
            if (BUTTON_TEXT_INDEX.SetAsDesktop == current_state)
            {
                SetWallPaperResource();
            }
            else if (BUTTON_TEXT_INDEX.DownLoadRes == current_state)
            {
                progress_grid.Visibility = Visibility.Visible;
                // Switching to DownLoading hides both buttons, so no second download can be
                // clicked while this one runs.
                setDwnSetBtnHideState(BUTTON_TEXT_INDEX.DownLoading);
                var httpWallpaper = new HttpHelper(m_wallPaperResUrl, m_absPathLocal);
                httpWallpaper.processShow += DownProcessCallBack;
                httpWallpaper.processCompleted += DownLoadWallPaperComplete;
                httpWallpaper.init();
                httpWallpaper.DownLoadStart();
            }
        }
       
        /// <summary>
        /// The percentage is worked out from the byte counts rather than taken from proc. For
        /// example 512 of 2048 gives 25. A total at or near zero only resets the bar, which avoids
        /// a division by zero.
        /// </summary>
        public void DownProcessCallBack(double totalNum, double num, int proc, string speed, string remainTime, string msg)
        {
            if (totalNum <= 0.0001)
            {
                dwn_progress.Value = 0;
                return;
            }

            int tmpProc = (int)((num / totalNum) * 100);
            dwn_progress.Value = tmpProc;
            dwn_progress_label.Content = tmpProc.ToString();
        }

        public void DownLoadWallPaperComplete(string msg)
        {
            // The failure popup appears only for downloads started through DownOrSetWallPaper,
            // because only that path sets the flag. Either way the card goes back to DownLoadRes
            // so the download can be retried.
            if (msg.Contains("Download fail"))
            {
                if (m_downLoadClickedOnce)
                {
                    ComMessageBox.Instance().Show("提醒", "资源下载失败，请检查网络是否正常", null);
                }
                progress_grid.Visibility = Visibility.Hidden;
                setDwnSetBtnHideState(BUTTON_TEXT_INDEX.DownLoadRes);
                m_downLoadClickedOnce = false;
                return;
            }

            progress_grid.Visibility = Visibility.Hidden;
            setDwnSetBtnHideState(BUTTON_TEXT_INDEX.SetAsDesktop);
            m_downLoadClickedOnce = false;

            // The state is already SetAsDesktop at this point, so DownOrSetWallPaper applies the
            // new wallpaper right away.
            if (IsFirstOne)
            {
                DownOrSetWallPaper();
            }

            // Retries the icon download when the download in the constructor has not left a cached
            // file.
            if (!File.Exists(m_absIcnPathLocal))      //not cache
            {
                string iconPath = string.Empty;
                myProperty.resource_url.TryGetValue("small", out iconPath);

                var httpHelpIcon = new HttpHelper(iconPath, m_absIcnPathLocal);
                httpHelpIcon.init();
                httpHelpIcon.DownLoadStart();
            }
        }

        private void Main_grid_MouseLeave(object sender, MouseEventArgs e)
        {
            suspend_content.Visibility = Visibility.Hidden;
        }

        private void Main_grid_MouseEnter(object sender, MouseEventArgs e)
        {
            suspend_content.Visibility = Visibility.Visible;
        }

        private void SetWallPaperResource()
        {
            string ext = Path.GetExtension(m_absPathLocal);
            string wp_path = m_absPathLocal;
            if (ext.Equals(".zip", StringComparison.OrdinalIgnoreCase))
            {
                // Only the ".zip" at the end is removed, so the folder is the one checked at start.
                string inner_path = Path.ChangeExtension(m_absPathLocal, null);
                // An existing unpacked folder is reused, so the archive is only extracted when the
                // folder is missing.
                if (!Directory.Exists(inner_path))
                {
                    SevenZipHelper.Extract(m_absPathLocal, inner_path);
                }

                // The archive is deleted even if extraction failed. The next attempt therefore
                // downloads it again instead of unpacking a bad file.
                File.Delete(m_absPathLocal);
                wp_path = inner_path;
                if (!Directory.Exists(wp_path))
                {
                    LogWriter.LogWrite(string.Format("extract zip file {0} faild, next time will download again ~ ", wp_path));
                    setDwnSetBtnHideState(BUTTON_TEXT_INDEX.DownLoadRes);
                    ComMessageBox.Instance().Show("提醒", "资源异常，请重新下载", null);
                    return;
                }
            }
            
            // The renderer receives the path as UTF-8 bytes and returns 0 on success. The
            // resulting state is CurrentDesktop on success and DownLoadRes otherwise.
            int retCode = WallpaperRenderInterface.Instance().Render(System.Text.Encoding.UTF8.GetBytes(wp_path));
            if (retCode == 0)
            {
                setDwnSetBtnHideState(BUTTON_TEXT_INDEX.CurrentDesktop);

                // Lets the owner react to this card becoming current, for example by resetting the
                // card that was current before.
                if (null != SetItemCallBack)
                {
                    SetItemCallBack(this);
                }
                Config.Instance().SetWallPaperRes(m_wallPaperResUrl);
                WallPaperLog.LogCurrentRes(myProperty.wp_name);
            }
            else
            {
                ComMessageBox.Instance().Show("提醒", "资源异常，请重新下载！若重新下载后依旧出现该问题，请及时反馈，谢谢!", null);
                LogWriter.LogWrite(string.Format("set resource error! resource: {0}", myProperty.wp_name));
                setDwnSetBtnHideState(BUTTON_TEXT_INDEX.DownLoadRes);
            }
        }

        /// <summary>
        /// Clears the current-desktop marker and returns the card to SetAsDesktop, because its
        /// resource is still on disk.
        /// </summary>
        public override void ResetWallPaperResource()
        {
            current_image_set.Visibility = Visibility.Hidden;
            setDwnSetBtnHideState(BUTTON_TEXT_INDEX.SetAsDesktop);
        }

        /// <summary>
        /// The state alone sets which control is visible: the download button for DownLoadRes, the
        /// set button for SetAsDesktop, and the marker and its label for CurrentDesktop.
        /// current_state is updated last.
        /// </summary>
        private void setDwnSetBtnHideState(BUTTON_TEXT_INDEX state)
        {
            dwn_btn.Visibility = BUTTON_TEXT_INDEX.DownLoadRes == state
                ? Visibility.Visible : Visibility.Hidden;
            set_btn.Visibility = BUTTON_TEXT_INDEX.SetAsDesktop == state ?
                Visibility.Visible : Visibility.Hidden;
            current_image_set.Visibility = BUTTON_TEXT_INDEX.CurrentDesktop == state ?
                Visibility.Visible : Visibility.Hidden;
            cur_set_label.Visibility = current_image_set.Visibility;
            current_state = state;
        }

        BUTTON_TEXT_INDEX current_state = BUTTON_TEXT_INDEX.DownLoadRes;
        /// <summary>
        /// Forces the state first so that DownOrSetWallPaper takes the download branch whatever the
        /// state was before.
        /// </summary>
        private void Dwn_btn_Click(object sender, RoutedEventArgs e)
        {
            setDwnSetBtnHideState(BUTTON_TEXT_INDEX.DownLoadRes);
            DownOrSetWallPaper();
        }

        /// <summary>
        /// Forces SetAsDesktop so that DownOrSetWallPaper applies the wallpaper.
        /// </summary>
        private void Set_btn_Click(object sender, RoutedEventArgs e)
        {
            setDwnSetBtnHideState(BUTTON_TEXT_INDEX.SetAsDesktop);
            DownOrSetWallPaper();
        }
    }
}
