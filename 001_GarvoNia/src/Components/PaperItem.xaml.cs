/*
 * Drives one wallpaper tile that downloads a dynamic wallpaper, unpacks it and hands it to the
 * renderer as the desktop. The constructor shows a cached or freshly fetched thumbnail, picks the
 * full resource URL, derives its local path and shows the download or set button by what is
 * already on disk. The current_state field steers every click: downloading runs an HttpHelper
 * whose callbacks update progress and move the tile to the set state when done. Setting extracts a
 * zip if needed, renders the result and on success saves the resource URL to the configuration.
 */
using System.IO;
using GarvoNia.Common;
using GarvoNia.Dialogs;

namespace GarvoNia.Components
{
    using System;
    using System.Windows;
    using System.Windows.Media.Imaging;
    public partial class PaperItem : PaperItemBase
    {
        /// <summary>
        /// Local path of the downloaded resource: the temp folder, then the URL's file name, then
        /// an extension taken from the MIME type; a zip here is extracted to the same path without
        /// ".zip".
        /// </summary>
        private string m_absPathLocal = string.Empty;
        private string m_wallPaperResUrl = string.Empty;
        /// <summary>
        /// Thumbnail cache path: the small URL's file name with ".png" appended, under the temp
        /// icon folder.
        /// </summary>
        private string m_absIcnPathLocal = string.Empty;

        /// <summary>
        /// Stops a second download from starting while in the download state; it is cleared again
        /// when a download completes or fails.
        /// </summary>
        private bool m_downLoadClickedOnce = false;
        /// <summary>
        /// Tile states; setDwnSetBtnHideState shows only the control that belongs to the state, and
        /// DownLoading hides both buttons and the current-desktop marker.
        /// </summary>
        private enum BUTTON_TEXT_INDEX
        {
            DownLoadRes = 0,
            SetAsDesktop,
            DownLoading,
            CurrentDesktop,
        }

        private BUTTON_TEXT_INDEX current_state = BUTTON_TEXT_INDEX.DownLoadRes;
        public PaperItem(WallPaperProperty pro):base(pro)
        {      
            InitializeComponent();
            InitPaperItemProperty();
        }

        //初始化图片资源信息
        private void InitPaperItemProperty()
        {
            // Without a property nothing is loaded, and current_state stays DownLoadRes.
            if(myProperty==null)
            {
                return;
            }

            //从temp资源中获取已下载的图片
            string thumbnailPathLocal = MHCommon.WallPaperTempPath + "icon\\";
            // The icon folder must exist before a thumbnail download can write into it.
            if (!Directory.Exists(thumbnailPathLocal))
            {
                Directory.CreateDirectory(thumbnailPathLocal);
            }

            string thumbnailUrl = string.Empty;
            // TryGetValue sets the out value to null when the key is missing, so the default
            // string.Empty does not survive a miss, and the item shows no icon.
            myProperty.resource_url.TryGetValue("small", out thumbnailUrl);  // 获取small字段的值
            

            string thumbnailFileName = Path.GetFileName(thumbnailUrl);
            m_absIcnPathLocal = thumbnailPathLocal + thumbnailFileName + ".png";

            // A cached thumbnail is loaded from disk; otherwise a download into the cache is
            // started and the brush below still uses the remote URL.
            if (File.Exists(m_absIcnPathLocal))
            {
                thumbnailUrl = m_absIcnPathLocal;
            }
            else
            {
                HttpHelper httpHelperIcn = new HttpHelper(thumbnailUrl, m_absIcnPathLocal);
                httpHelperIcn.init();
                httpHelperIcn.DownLoadStart();
            }
            if (thumbnailUrl != null)
            {
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri(thumbnailUrl);
                bitmapImage.EndInit();

                System.Windows.Media.ImageBrush brush = new System.Windows.Media.ImageBrush();
                brush.ImageSource = bitmapImage;
                this.paper_image.Background = brush;
            }

            // The resolution fallback is 1080P first, then other, then 2K; each miss leaves null,
            // so the next key is tried.
            m_wallPaperResUrl = string.Empty;
            myProperty.resource_url.TryGetValue("1080P", out m_wallPaperResUrl);
            if (m_wallPaperResUrl == null)
            {
                myProperty.resource_url.TryGetValue("other", out m_wallPaperResUrl);
            }
            if (m_wallPaperResUrl == null)
            {
                myProperty.resource_url.TryGetValue("2K", out m_wallPaperResUrl);
            }
            string filename = Path.GetFileName(m_wallPaperResUrl);
            string fileExt = string.Empty;
            // The extension is the MIME subtype with a leading dot. For example, application/zip
            // gives ".zip", and "video/mp4; codecs=x" gives ".mp4" after the cut at the semicolon.
            // Any other MIME gives no extension.
            if (myProperty.mime.Contains("image/"))
            {
                fileExt = myProperty.mime.Replace("image/", ".");
            }
            else if (myProperty.mime.Contains("video/"))
            {
                fileExt = myProperty.mime.Replace("video/", ".");
            }
            else if (myProperty.mime.Contains("application/"))
            {
                fileExt = myProperty.mime.Replace("application/", ".");
            }

            int splitIdx = fileExt.IndexOf(";");
            if (splitIdx >= 0)
            {
                fileExt = fileExt.Substring(0,splitIdx);
            }

            // outputDir is the same path without the extension, the folder a zip is extracted
            // into; for example, temp\abc.zip pairs with temp\abc.
            m_absPathLocal = MHCommon.WallPaperTempPath + filename + fileExt;
            string outputDir = MHCommon.WallPaperTempPath + filename;


            // The item counts as downloaded if the extracted folder, the unextracted zip or the
            // downloaded file is present.
            if(CheckResourceExist(outputDir) || File.Exists(m_absPathLocal))
            {
                setDwnSetBtnHideState(BUTTON_TEXT_INDEX.SetAsDesktop);
            }
            else
            {
               setDwnSetBtnHideState(BUTTON_TEXT_INDEX.DownLoadRes);
            }

            label_name_text.Text = myProperty.wp_name;
        }

        /// <summary>
        /// Acts on the current state: it downloads once from DownLoadRes, applies the wallpaper
        /// from SetAsDesktop, and ignores DownLoading and CurrentDesktop.
        /// </summary>
        private void DownOrSetWallPaper()
        {
            if (current_state == BUTTON_TEXT_INDEX.DownLoadRes)
            {
                // Blocks a repeat start while the flag from an earlier start is still set; the
                // completion callback clears it.
                if (m_downLoadClickedOnce)
                {
                    return;
                }

                StartDownLoadWallPaper();
                m_downLoadClickedOnce = true;
            }
            else if(current_state == BUTTON_TEXT_INDEX.SetAsDesktop)
            {
                SetWallPaperResource();
            }
        }

        /// <summary>
        /// Applies the wallpaper at once when it is already downloaded, starts a download only from
        /// DownLoadRes, and does nothing in the other states.
        /// </summary>
        public override void StartDownLoadWallPaper()
        {
            LogWriter.LogWrite("StartDownLoadWallPaper~ ");
            if (current_state == BUTTON_TEXT_INDEX.SetAsDesktop)
            {
                SetWallPaperResource();
                return;
            }
  
            if (current_state == BUTTON_TEXT_INDEX.DownLoadRes)
            {
                LogWriter.LogWrite("need download from net ~ ");
                // Switching to DownLoading before the request starts keeps DownOrSetWallPaper from
                // acting on further clicks during the download.
                progress_grid.Visibility = Visibility.Visible;
                setDwnSetBtnHideState(BUTTON_TEXT_INDEX.DownLoading);
                HttpHelper httpHelper = new HttpHelper(m_wallPaperResUrl, m_absPathLocal);
                // Both callbacks are attached before init and DownLoadStart, so events raised as
                // soon as the download begins still reach the tile.
                httpHelper.processShow += new HttpHelper.delDownFileHandler(DownProcessCallBack);  //刷新下载进度
                httpHelper.processCompleted += new HttpHelper.delDownCompleted(DownLoadWallPaperComplete);  //下载结束后通知应用层
                httpHelper.init();
                httpHelper.DownLoadStart(); //开始下载
            }
        }

        //下载进度返回，及时跟新app下载进度
        public void DownProcessCallBack(double totalNum, double num, int proc, string speed, string remainTime, string msg)
        {         
             // A zero or near-zero total leaves the bar at 0 instead of dividing by it, and the
             // label is not updated in that case.
             if (totalNum <= 0.0001)
             {
                 dwn_progress.Value = 0;
                 return;
             }

             // The cast truncates: for example, 2.5 of 10 gives 25, and 9.99 of 10 gives 99 rather
             // than 100.
             int percent = (int)((num / totalNum) * 100.0);
             dwn_progress.Value = percent;
             dwn_progress_label.Content = percent.ToString();
        }

        /// <summary>
        /// Completion callback: a message containing "Download fail" returns the tile to the
        /// download state, and any other message counts as success.
        /// </summary>
        public void DownLoadWallPaperComplete(string msg)
        {
            // 下载失败
            if (msg.Contains("Download fail"))
            {
                // The warning depends on the click flag, which is why the flag is cleared only
                // after this check.
                if (m_downLoadClickedOnce)
                {
                    ComMessageBox.Instance().Show("提醒","资源下载失败，请检查网络是否正常", null);
                }

                progress_grid.Visibility = Visibility.Hidden;
                setDwnSetBtnHideState(BUTTON_TEXT_INDEX.DownLoadRes);
                m_downLoadClickedOnce = false;
            }
            else
            {
                progress_grid.Visibility = Visibility.Hidden;
                setDwnSetBtnHideState(BUTTON_TEXT_INDEX.SetAsDesktop);
                m_downLoadClickedOnce = false;
                // The first tile applies itself right after its download; since the state is
                // already SetAsDesktop, DownOrSetWallPaper goes straight to SetWallPaperResource.
                if (IsFirstOne)
                {
                    DownOrSetWallPaper();
                }

                //下载缩略图
                if(!File.Exists(m_absIcnPathLocal))
                {
                    string tmpPicUrl = string.Empty;
                    myProperty.resource_url.TryGetValue("small", out tmpPicUrl);

                    HttpHelper httpHelperIcn = new HttpHelper(tmpPicUrl, m_absIcnPathLocal);
                    httpHelperIcn.init();
                    httpHelperIcn.DownLoadStart();
                }
            }
        }

        /// <summary>
        /// Hovering shows the suspend_content overlay, and leaving hides it again.
        /// </summary>
        private void Main_grid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
             suspend_content.Visibility = System.Windows.Visibility.Hidden;
        }

        private void Main_grid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
             suspend_content.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// 设置壁纸资源
        /// </summary>
        private void SetWallPaperResource()
        {
            LogWriter.LogWrite("SetWallPaperResource~ ");
            // A non-zip resource is rendered from the downloaded file itself; only a zip is
            // unpacked first.
            string fileExt = Path.GetExtension(m_absPathLocal);
            string outputDir = m_absPathLocal;

            //解压资源
            if (fileExt.Equals(".zip", StringComparison.OrdinalIgnoreCase))
            {
                LogWriter.LogWrite(string.Format("extract zip file start: {0}", m_absPathLocal));
                // Removes the ".zip" at the end of the path to get the folder name, for example
                // temp\abc.zip becomes temp\abc. An existing folder is reused without extracting
                // again.
                string zipOutDir = Path.ChangeExtension(m_absPathLocal, null); //去掉zip文件名
                if (!Directory.Exists(zipOutDir))
                {
                    SevenZipHelper.Extract(m_absPathLocal, zipOutDir);
                }
                LogWriter.LogWrite("extract zip file finished ~ ");
                // The zip is deleted whether or not the folder now exists, so the check below can
                // only offer a fresh download when the folder is missing.
                File.Delete(m_absPathLocal);
                outputDir = zipOutDir;

                if (!Directory.Exists(outputDir))
                {
                    LogWriter.LogWrite(string.Format("extract zip file {0} faild, next time will download again ~ ", outputDir));
                    setDwnSetBtnHideState(BUTTON_TEXT_INDEX.DownLoadRes);
                    ComMessageBox.Instance().Show("提醒","资源异常，请重新下载", null);
                    return;
                }
            }

            LogWriter.LogWrite(string.Format("set wallpaper: {0}", outputDir));
            /*输出资源目录，去加载资源。*/
            if (Interfaces.WallpaperRenderInterface.Instance().Render(System.Text.Encoding.UTF8.GetBytes(outputDir)) == 0)
            {
                setDwnSetBtnHideState(BUTTON_TEXT_INDEX.CurrentDesktop);
                // The owner is told which tile is now the desktop.
                if (SetItemCallBack != null)
                {
                    SetItemCallBack(this);
                }

                //设置好了之后本地保存 下次默认优先应用上一次设置的壁纸资源
                Config.Instance().SetWallPaperRes(m_wallPaperResUrl);

                WallPaperLog.LogCurrentRes(myProperty.wp_name);
            }
            else
            {
                ComMessageBox.Instance().Show("提醒","资源异常，请重新下载！若重新下载后依旧出现该问题，请及时反馈，谢谢!", null);
                LogWriter.LogWrite(string.Format("set resource error! resource: {0}", myProperty.wp_name));
                // After a render failure the tile goes back to the download state, so the next
                // click fetches the resource again.
                setDwnSetBtnHideState(BUTTON_TEXT_INDEX.DownLoadRes);
            }
        }

        /// <summary>
        /// 重置壁纸的可用按钮
        /// </summary>
        public override void ResetWallPaperResource()
        {
             // Returns a tile that was the desktop to the set state, hiding the current-desktop
             // marker, without touching any files.
             current_image_set.Visibility = Visibility.Hidden;
             setDwnSetBtnHideState(BUTTON_TEXT_INDEX.SetAsDesktop);
        }

        /// <summary>
        /// The one place that maps a state to visibility: dwn_btn for DownLoadRes, set_btn for
        /// SetAsDesktop, marker and label for CurrentDesktop, and nothing for DownLoading. Every
        /// state change goes through it, which keeps current_state and the controls in step.
        /// </summary>
        private void setDwnSetBtnHideState(BUTTON_TEXT_INDEX state)
        {
            dwn_btn.Visibility = (state == BUTTON_TEXT_INDEX.DownLoadRes) ? Visibility.Visible : Visibility.Hidden;
            set_btn.Visibility = (state == BUTTON_TEXT_INDEX.SetAsDesktop) ? Visibility.Visible : Visibility.Hidden;
            current_image_set.Visibility = (state == BUTTON_TEXT_INDEX.CurrentDesktop) ? Visibility.Visible : Visibility.Hidden;
            cur_set_label.Visibility = current_image_set.Visibility;
            current_state = state;
        }

        /// <summary>
        /// Each button sets its own state before acting, so a click acts on the button pressed,
        /// whatever current_state held before.
        /// </summary>
        private void Dwn_btn_Click(object sender, RoutedEventArgs e)
        {
            setDwnSetBtnHideState(BUTTON_TEXT_INDEX.DownLoadRes);
            DownOrSetWallPaper();
        }

        private void Set_btn_Click(object sender, RoutedEventArgs e)
        {
            setDwnSetBtnHideState(BUTTON_TEXT_INDEX.SetAsDesktop);
            DownOrSetWallPaper();
        }

    }
}
