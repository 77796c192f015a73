/*
 * Tests HttpHelper downloads, HttpPostHelper posts and SevenZipHelper unpacking against TestServer
 * on the loopback address, writing files under TestSupport.DataRoot. Every download goes through
 * one helper that blocks until the completion callback arrives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using GarvoNia.Common;
using Xunit;

namespace GarvoNia.Tests
{
    public class HttpTests
    {
        /// <summary>
        /// Records each progress percentage, calls init then DownLoadStart, and returns the
        /// completion message; the test fails if completion does not come within 10 seconds.
        /// </summary>
        private static string Download(HttpHelper helper, List<int> progress)
        {
            string message = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            helper.processShow += (total, num, proc, speed, remain, msg) => progress.Add(proc);
            helper.processCompleted = msg => { message = msg; done.Set(); };
            helper.init();
            helper.DownLoadStart();
            Assert.True(done.Wait(10000));
            return message;
        }

        [Fact]
        public void FileArrivesWholeWithProgressAndItsStatedSize()
        {
            using (TestServer server = new TestServer())
            {
                // 300 KiB of bytes from a fixed seed, so the content is the same on every run.
                byte[] video = new byte[300 * 1024];
                new Random(1).NextBytes(video);
                server.Files["/a1/video.mp4"] = video;
                string path = Path.Combine(TestSupport.DataRoot, "video.mp4");
                List<int> progress = new List<int>();

                string message = Download(new HttpHelper(server.Url + "a1/video.mp4", path), progress);

                Assert.DoesNotContain("Download fail", message);
                Assert.Equal(video, File.ReadAllBytes(path));
                Assert.Equal(100, progress[progress.Count - 1]);
                // A single match for video.mp4* means no partial or temporary file is left beside
                // the finished one.
                Assert.Single(Directory.GetFiles(TestSupport.DataRoot, "video.mp4*"));
                Assert.Equal(video.Length, HttpHelper.GetFileContentLength(server.Url + "a1/video.mp4"));
                // The server answers 404 for this path, and the length is then expected to be 0.
                Assert.Equal(0, HttpHelper.GetFileContentLength(server.Url + "missing.mp4"));
            }
        }

        [Fact]
        public void MissingFileEndsInDownloadFailAndLeavesNoFile()
        {
            using (TestServer server = new TestServer())
            {
                string path = Path.Combine(TestSupport.DataRoot, "missing.mp4");

                string message = Download(new HttpHelper(server.Url + "missing.mp4", path), new List<int>());

                Assert.Contains("Download fail", message);
                // No file with the target's name as prefix may stay behind after a failed
                // download.
                Assert.Empty(Directory.GetFiles(TestSupport.DataRoot, "missing.mp4*"));
            }
        }

        [Fact]
        public void PostSendsJsonAndReturnsTheAnswerOrEmptyOnFailure()
        {
            using (TestServer server = new TestServer())
            {
                server.Answer = "{\"succ\":true}";

                Assert.Equal("{\"succ\":true}", HttpPostHelper.Post(server.Url + "wallpaper/feedback", "{\"Suggestion\":\"好看\"}"));
                // The body must reach the server unchanged, including its non-ASCII text, which
                // TestServer reads as UTF-8.
                Assert.Equal("{\"Suggestion\":\"好看\"}", server.Posts[0]);
            }
            // A disposed server leaves its port closed, so the post fails and an empty string is
            // expected instead of an exception.
            TestServer closed = new TestServer();
            closed.Dispose();
            Assert.Equal("", HttpPostHelper.Post(closed.Url + "wallpaper/list", "{}"));
        }

        [Fact]
        public void ZipUnpacksAndBadArchiveLeavesNoFolder()
        {
            string zip = Path.Combine(TestSupport.DataRoot, "res.zip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry("resource.meta").Open()))
            {
                writer.Write("{\"type\":\"video\",\"path\":\"video.mp4\"}");
            }
            string bad = Path.Combine(TestSupport.DataRoot, "bad.zip");
            File.WriteAllText(bad, "not a zip");

            SevenZipHelper.Extract(zip, Path.Combine(TestSupport.DataRoot, "res"));
            // The bad archive is plain text; Extract logs the failure and deletes the output
            // folder instead of throwing.
            SevenZipHelper.Extract(bad, Path.Combine(TestSupport.DataRoot, "bad"));

            Assert.True(File.Exists(Path.Combine(TestSupport.DataRoot, "res", "resource.meta")));
            Assert.False(Directory.Exists(Path.Combine(TestSupport.DataRoot, "bad")));
        }
    }
}
