/*
 * Describes one wallpaper's three media files (an icon image, a preview video and the main video)
 * and fetches them over HTTP. Each file has a remote URL, a working path and a cache path. The
 * constructors fill these from a server info record, from a local id and title, or from explicit
 * URLs, and they turn protocol-relative URLs into https ones. TryGetPath downloads one file to its
 * working path on demand, while DownLoadAll fills all three cache paths and reports a combined
 * count. RemoveFile and ExistFile act on the same cache paths.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Reflection;
using GarvoNia.Dialogs;

namespace GarvoNia.Common
{
    public class WallPaperItem
    {
        /// <summary>
        /// The *_path members are the working locations that TryGetPath reads and writes, and the
        /// *_cache members are the locations that DownLoadAll, RemoveFile and ExistFile use; the
        /// two sets match only in the non-local case of the first constructor.
        /// </summary>
        public string icon_path { get; set; }
        public string video_path { get; set; }
        public string preview_path { get; set; }
        public string icon_cache { get; set; }
        public string video_cache { get; set; }
        public string preview_cache { get; set; }
        public string icon_url { get; set; }
        public string video_url { get; set; }
        public string preview_url { get; set; }
        public string title { get; set; }
        public string id { get; set; }
        /// <summary>
        /// When local is true, the working paths sit under a "local" folder beside the executing
        /// assembly and that folder is not created here; otherwise they equal the cache paths under
        /// the temp folder, which is created if missing.
        /// </summary>
        public WallPaperItem(WallPaperInfo wpinfo, bool local = false)
        {
            id = wpinfo.id;
            string fileFolder = "";
            // The cache folder is always under the temp path, even for local items, so DownLoadAll
            // still targets it.
            string cacheFileFolder = MHCommon.WallPaperTempPath + wpinfo.id + "\\";
            
            if (local)
            {
                fileFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\local\\" + wpinfo.id + "\\";
            }
            else
            {
                fileFolder = MHCommon.WallPaperTempPath + wpinfo.id + "\\";
                if (!Directory.Exists(fileFolder))
                {
                    Directory.CreateDirectory(fileFolder);
                }
            }

            icon_url = wpinfo.imageUrl;
            if (icon_url != null)
            {
                if (!icon_url.Contains("https"))
                {
                    icon_url = "https:" + icon_url;
                }
            }
            video_url = wpinfo.url;
            if (video_url != null)
            {
                if (!video_url.Contains("https"))
                {
                    video_url = "https:" + video_url;
                }
            }
            string preview = "";
            // When the key is absent, TryGetValue sets preview to null, so the check below falls
            // back to the main video URL.
            wpinfo.customAttrInfos.TryGetValue("Poster", out preview);
            if (preview == null)
            {
                preview = wpinfo.url;
            }
            preview_url = preview;
            if (preview_url != null)
            {
                if (!preview_url.Contains("https"))
                {
                    preview_url = "https:" + preview_url;
                }
            }

            icon_path = fileFolder + "icon.jpg";
            video_path = fileFolder + "video.mp4";
            preview_path = fileFolder + "preview.mp4";

            icon_cache = cacheFileFolder + "icon.jpg";
            video_cache = cacheFileFolder + "video.mp4";
            preview_cache = cacheFileFolder + "preview.mp4";

            title = wpinfo.title;
        }
        /// <summary>
        /// Sets only the id, the title and the working paths under the assembly's "local" folder;
        /// every URL and cache path stays null.
        /// </summary>
        public WallPaperItem(string id, string title)
        {
            string exeFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            this.id = id;
            this.icon_path = exeFile + "\\local//" + id + "\\icon.jpg";
            this.video_path = exeFile + "\\local//" + id + "\\video.mp4";
            this.preview_path = exeFile + "\\local//" + id + "\\preview.mp4";
            this.title = title;
        }
        /// <summary>
        /// Unlike the first constructor, this one treats an empty string like null: such URLs get
        /// no scheme added, and an empty preview falls back to the video URL. The cache paths stay
        /// null here.
        /// </summary>
        public WallPaperItem(string _id, string _title, string _icon_url, string _video_url, string _preview_url = null)
        {
            id = _id;
            string fileFolder = MHCommon.WallPaperTempPath + _id + "//";
            if (!Directory.Exists(fileFolder))
            {
                Directory.CreateDirectory(fileFolder);
            }
            icon_url = _icon_url;
            if (icon_url != null && icon_url != "" && !icon_url.Contains("https"))
            {
                    icon_url = "https:" + icon_url;
            }
            video_url = _video_url;
            if (video_url != null && video_url != "" && !video_url.Contains("https"))
            {
                    video_url = "https:" + video_url;
            }
            string preview = _preview_url;
            if (preview == null || preview == "")
            {
                preview = _video_url;
            }
            preview_url = preview;
            if (preview_url != null && preview_url != "" && !preview_url.Contains("https"))
            {
                    preview_url = "https:" + preview_url;
            }

            icon_path = fileFolder + "icon.jpg";
            video_path = fileFolder + "video.mp4";
            preview_path = fileFolder + "preview.mp4";

            title = _title;
        }
        public delegate void GotCallback(string path);
        /// <summary>
        /// Any type other than "preview" or "video" selects the icon. If the file already exists,
        /// cb gets its path at once. Otherwise a download starts, and the result goes through cb;
        /// the returned string is empty on every path.
        /// </summary>
        public string TryGetPath(string type , GotCallback cb = null)
        {
            string path = icon_path;
            string url = icon_url;
            if (type == "preview")
            {
                path = preview_path;
                url = preview_url;
            }
            else if (type == "video")
            {
                path = video_path;
                url = video_url;
            }
            if (File.Exists( path))
            {
                cb?.Invoke(path);
            }
            else
            {
                // Only the video is checked against free disk space. When it would not fit, a
                // message box is shown, cb gets null and nothing is downloaded.
                if (type == "video")
                {
                    if (  MHCommon.GetDiskFreeSpace() < GetSize())
                    {
                        ComMessageBox.Instance().Show("当前无法下载", "存储空间即将耗尽，请删除一些收藏来下载最新的桌面吧~", null);
                        cb?.Invoke(null);
                        return "";
                    }
                }
                
                HttpHelper _httpHelper = new HttpHelper(url, path);
                // Runs when the download finishes. A message containing "Download fail" turns the
                // reported path into null, so the caller sees null instead of a missing file.
                HttpHelper.delDownCompleted dls = delegate (string msg)
                {
                    if (msg.Contains("Download fail"))
                    {
                        path = null;
                        LogWriter.LogWrite("Download fail: "+url);
                    }
                    if (cb != null && type != "icon")
                        cb(path);
                };
                _httpHelper.processCompleted = dls;
                _httpHelper.init();
                _httpHelper.DownLoadStart();
                // For the icon, the completion callback above is suppressed, and cb gets the
                // remote URL right after the download starts rather than the local path after it
                // ends.
                if(type == "icon") cb?.Invoke(url);
            }
            return "";
        }

        /// <summary>
        /// Measures the main video only, by the length HttpHelper reports for video_url.
        /// </summary>
        public long GetSize()
        {
            return GetSize(video_url);
        }
        public long GetSize(string url)
        {
            return HttpHelper.GetFileContentLength(url);
        }

        void DownloadFile(string url, string path, HttpHelper.delDownCompleted dcb)
        {
            HttpHelper _httpHelper = new HttpHelper(url, path);
            _httpHelper.processCompleted = dcb;
            _httpHelper.init();
            _httpHelper.DownLoadStart();
        }
        public delegate void DownloadCallback(int count);
        /// <summary>
        /// Makes sure the three cache files exist, downloading only the missing ones unless force
        /// is set. cb gets 3 when all three are present or downloaded, a negative number when any
        /// download fails, and -3 when disk space is short.
        /// </summary>
        public void DownLoadAll(DownloadCallback cb = null, bool force = false)
        {
            int complete = 0;
            int finish = 0;
            if (!Directory.Exists(MHCommon.WallPaperTempPath + id + "\\"))
            {
                Directory.CreateDirectory(MHCommon.WallPaperTempPath + id + "\\");
            }
            // finish counts every finished download, failed or not.
            HttpHelper.delDownCompleted dls = delegate (string msg) { 
                // A failure subtracts three, so any failure drives the total below zero, e.g. two
                // successes and one failure give 1 + 1 - 3 = -1; three successes give 3.
                if(msg.Contains("Download fail"))
                { 
                    LogWriter.LogWrite("Download fail: "+msg);
                    complete-=3;
                }
                else
                    complete++;
                finish++;
                // cb fires once, when the third result arrives; files already cached count toward
                // finish below, so only the queued downloads need to report.
                if(finish == 3 && cb != null) cb(complete);
            };
            // A forced run deletes the cached files first, so every file is fetched again.
            if(force)
            {
                RemoveFile();
            }

            List<KeyValuePair<string, string>> toDownloadList = new List< KeyValuePair<string, string>>();
            // A file already in the cache counts as both complete and finished, so it needs no
            // callback later.
            if (force || !File.Exists(icon_cache))
            {
                toDownloadList.Add(new KeyValuePair<string, string>(icon_url, icon_cache));
            }
            else
            {
                complete += 1;
                finish += 1;
            }

            if (force || !File.Exists(preview_cache))
            {
                toDownloadList.Add(new KeyValuePair<string, string>(preview_url, preview_cache));
            }
            else
            {
                complete += 1;
                finish += 1;
            }

            if (force || !File.Exists(video_cache))
            {
                toDownloadList.Add(new KeyValuePair<string, string>(video_url, video_cache));
            }
            else
            {
                complete += 1;
                finish += 1;
            }
            // Nothing is queued, so the callback would never run; report 3 here and stop.
            if (finish == 3)
            {
                cb?.Invoke(3);
                return;
            }

            var freeDisk = MHCommon.GetDiskFreeSpace();
            long downloadSize = 0;

            // The sizes of all queued files are summed so that the disk check covers the whole
            // batch, not each file alone.
            foreach (var item in toDownloadList)
            {
                downloadSize += GetSize(item.Key);
            }

            // When space is short, nothing is downloaded and the completion callback never runs;
            // cb hears -3 directly.
            if (freeDisk < downloadSize)
            {
                ComMessageBox.Instance().Show("当前无法下载", "存储空间即将耗尽，请删除一些收藏来下载最新的桌面吧~", null);
                cb?.Invoke(-3);
            }
            else
            {
                foreach (var item in toDownloadList)
                {
                    DownloadFile(item.Key, item.Value, dls);
                }
            }
        }
        /// <summary>
        /// Each delete has its own try block, so a failure on one file is logged and the remaining
        /// files are still tried.
        /// </summary>
        public void RemoveFile()
        {
            try
            {
                if (File.Exists(video_cache))
                    File.Delete(video_cache);
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite("delete " + video_path + "faild: " + ex.ToString());
            }
            try
            {
                if (File.Exists(preview_cache))
                    File.Delete(preview_cache);
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite("delete " + preview_path + "faild: " + ex.ToString());
            }
            try
            {
                if (File.Exists(icon_cache))
                    File.Delete(icon_cache);
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite("delete " + icon_path + "faild: " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns true only when all three cache files exist; an exception while checking also
        /// counts as false.
        /// </summary>
        public bool ExistFile()
        {
            try
            {
                if (!File.Exists(video_cache))
                    return false;
                if (!File.Exists(preview_cache))
                    return false;
                if (!File.Exists(icon_cache))
                    return false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
