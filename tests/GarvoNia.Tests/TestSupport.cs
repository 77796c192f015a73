using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GarvoNia.Common;
using Xunit;

// The managers are singletons over one data folder: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarvoNia.Tests
{
    static class TestSupport
    {
        public static string DataRoot;

        /// <summary>
        /// Points the program's data folder (under the user's local data folder) at a fresh
        /// folder of this run, before any test touches it.
        /// </summary>
        [ModuleInitializer]
        internal static void UseFreshDataFolder()
        {
            DataRoot = Path.Combine(Path.GetTempPath(), "garvonia-tests-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(DataRoot);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataRoot);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(DataRoot, true);
        }

        /// <summary>
        /// Events dispatch at once on the calling thread, as on the UI thread.
        /// </summary>
        public static void InitEventsHere()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            EventMgr.Instance().InitEventMgr();
        }

        public static WallPaperInfo Info(string id)
        {
            return new WallPaperInfo
            {
                id = id,
                title = "标题" + id,
                url = "//files.example/" + id + "/video.mp4",
                imageUrl = "//files.example/" + id + "/icon.jpg",
                customAttrInfos = new Dictionary<string, string> { { "Poster", "//files.example/" + id + "/preview.mp4" } },
            };
        }

        public static WallPaperInfos Infos(params string[] ids)
        {
            return new WallPaperInfos { succ = true, count = ids.Length, result = new List<WallPaperInfo>(Array.ConvertAll(ids, Info)) };
        }

        /// <summary>
        /// Puts the three cache files of each id on disk, so nothing is downloaded for them.
        /// </summary>
        public static void OnDisk(params string[] ids)
        {
            foreach (string id in ids)
            {
                WallPaperItem item = new WallPaperItem(Info(id));
                File.WriteAllText(item.icon_cache, "icon");
                File.WriteAllText(item.preview_cache, "preview");
                File.WriteAllText(item.video_cache, "video");
            }
        }
    }

    /// <summary>
    /// An HTTP server on 127.0.0.1: GET and HEAD answer Files by path, 404 otherwise; POST records
    /// the body and answers Answer.
    /// </summary>
    sealed class TestServer : IDisposable
    {
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly List<string> Posts = new List<string>();
        public string Answer = "";
        public readonly string Url;
        private readonly HttpListener listener = new HttpListener();

        public TestServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Loop);
        }

        private async Task Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                HttpListenerResponse response = context.Response;
                byte[] body;
                if (context.Request.HttpMethod == "POST")
                {
                    lock (Posts)
                    {
                        Posts.Add(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
                    }
                    body = Encoding.UTF8.GetBytes(Answer);
                }
                else if (!Files.TryGetValue(context.Request.Url.AbsolutePath, out body))
                {
                    response.StatusCode = 404;
                    body = new byte[0];
                }
                response.ContentLength64 = body.Length;
                if (context.Request.HttpMethod != "HEAD")
                {
                    response.OutputStream.Write(body, 0, body.Length);
                }
                response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
