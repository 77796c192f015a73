using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace GarvoNia.Common
{
    /// <summary>
    /// Downloads one URL to a file in the background. Progress and the end are reported on the
    /// thread that called init. The file is written beside path and moved there only when
    /// complete, so a file at path is always whole.
    /// </summary>
    public class HttpHelper
    {
        public delegate void delDownFileHandler(double totalNum, double num, int proc, string speed, string remainTime, string msg);
        public delegate void delDownCompleted(string msg);

        public delDownFileHandler processShow;
        public delDownCompleted processCompleted;

        /// <summary>
        /// Static, so helpers writing the same path never check and move at the same time.
        /// </summary>
        private static readonly object s_moveLock = new object();
        private readonly string m_url;
        private readonly string m_path;
        private SynchronizationContext m_context;

        public HttpHelper(string url, string path)
        {
            m_url = url;
            m_path = path;
        }

        public void init()
        {
            // Call on the UI thread before DownLoadStart; without it the callbacks run on the pool
            // thread.
            m_context = SynchronizationContext.Current;
        }

        public void DownLoadStart()
        {
            ThreadPool.QueueUserWorkItem(state => DownLoad());
        }

        private void Report(Action action)
        {
            if (m_context != null)
            {
                m_context.Post(state => action(), null);
            }
            else
            {
                action();
            }
        }

        private void DownLoad()
        {
            // A unique name per download, so two downloads of the same path never share a file.
            string tempPath = m_path + "." + Guid.NewGuid().ToString("N") + ".download";
            try
            {
                WebRequest request = WebRequest.Create(m_url);
                using (WebResponse response = request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(tempPath))
                {
                    // ContentLength is -1 when the server sends no length; then proc stays 0 and
                    // remain stays "".
                    double total = response.ContentLength;
                    double num = 0;
                    int lastProc = -1;
                    byte[] buffer = new byte[64 * 1024];
                    Stopwatch watch = Stopwatch.StartNew();
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        num += read;
                        // For 3,000,000 of 12,000,000 bytes, proc is 25. Only a change of percent
                        // is reported, so with no length only the first chunk reports.
                        int proc = total > 0 ? (int)(num * 100 / total) : 0;
                        if (proc == lastProc)
                        {
                            continue;
                        }
                        lastProc = proc;
                        // 速度 KB/s，剩余时间 分:秒
                        double seconds = Math.Max(watch.Elapsed.TotalSeconds, 0.001);
                        double speed = num / seconds;
                        // With 6,000,000 bytes left at 1,000,000 B/s, this gives 6 s, shown as
                        // "00:06".
                        string remain = total > 0 ? TimeSpan.FromSeconds((total - num) / speed).ToString(@"mm\:ss") : "";
                        // Copied because num keeps growing after the post, and the lambda runs
                        // later.
                        double done = num;
                        Report(() => processShow?.Invoke(total, done, proc, string.Format("{0:F1}KB/s", speed / 1024), remain, "Downloading"));
                    }
                }
                lock (s_moveLock)
                {
                    // 另一个下载已先完成同一文件
                    if (File.Exists(m_path))
                    {
                        File.Delete(tempPath);
                    }
                    else
                    {
                        // File.Move throws when the target exists; checking under the lock keeps
                        // helpers from racing.
                        File.Move(tempPath, m_path);
                    }
                }
                Report(() => processCompleted?.Invoke("Download complete: " + m_path));
            }
            catch (Exception ex)
            {
                try
                {
                    // Its own try, since the temp file may not exist yet and a failed delete must
                    // not hide the first error.
                    File.Delete(tempPath);
                }
                catch
                {
                }
                LogWriter.LogWrite("Download fail: " + m_url + " " + ex.Message);
                // Failures also arrive through processCompleted; only the message prefix tells
                // them apart.
                Report(() => processCompleted?.Invoke("Download fail: " + ex.Message));
            }
        }

        /// <summary>
        /// The size the server states for url, 0 when unknown or unreachable.
        /// </summary>
        public static long GetFileContentLength(string url)
        {
            try
            {
                WebRequest request = WebRequest.Create(url);
                request.Method = "HEAD";
                using (WebResponse response = request.GetResponse())
                {
                    // An unknown length is -1, which becomes 0.
                    return Math.Max(response.ContentLength, 0);
                }
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite("get content length fail: " + url + " " + ex.Message);
                return 0;
            }
        }
    }
}
