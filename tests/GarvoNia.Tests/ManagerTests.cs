/*
 * Tests RecommendMgr's list, stepping and new-wallpaper detection and CollectMgr's saved
 * favourites. Each constructor dispatches events inline and puts the cache files of its ids on
 * disk first, so the managers find them present instead of downloading. Favourites a test adds are
 * removed at its end because both managers are shared instances.
 */
using System.Collections.Generic;
using System.IO;
using GarvoNia.Common;
using Newtonsoft.Json;
using Xunit;

namespace GarvoNia.Tests
{
    public class RecommendMgrTests
    {
        public RecommendMgrTests()
        {
            TestSupport.InitEventsHere();
            TestSupport.OnDisk("r1", "r2", "r3", "r4");
        }

        [Fact]
        public void FeedAnswerBecomesTheListAndAnnouncesItWhenAllIsOnDisk()
        {
            using (TestServer server = new TestServer())
            {
                // The answer is the JSON of Infos, posted and parsed back, so NewInit gets an
                // object read from server JSON.
                server.Answer = JsonConvert.SerializeObject(TestSupport.Infos("r1", "r2"));
                int downloaded = 0;
                int id = EventMgr.Instance().register_event_recver("DOWNLOADED_NEW", () => downloaded++, true);

                WallPaperInfos infos = JsonConvert.DeserializeObject<WallPaperInfos>(HttpPostHelper.Post(server.Url + "wallpaper/list", "{\"tags\":\"[]\",\"version\":\"1\"}"));
                // With no previous list there is nothing to compare against, so GetNewId below is
                // expected to be empty.
                RecommendMgr.Instance().NewInit(infos, null);
                EventMgr.Instance().unregister_event_recver("DOWNLOADED_NEW", id);

                // All files are already on disk, and DOWNLOADED_NEW is expected exactly once for
                // the whole list.
                Assert.Equal(1, downloaded);
                List<WallPaperItem> items = RecommendMgr.Instance().GetAllItem();
                Assert.Equal(new[] { "r1", "r2" }, items.ConvertAll(item => item.id));
                // The protocol-relative //files.example address is expected with https: put in
                // front.
                Assert.Equal("https://files.example/r1/video.mp4", items[0].video_url);
                Assert.Equal("", RecommendMgr.Instance().GetNewId());
            }
        }

        [Fact]
        public void StepsThroughTheListAndStopsAtItsEnds()
        {
            RecommendMgr.Instance().NewInit(TestSupport.Infos("r1", "r2", "r3"), null);
            RecommendMgr recommend = RecommendMgr.Instance();

            Assert.Equal("r2", recommend.GetNext("r1").id);
            Assert.Null(recommend.GetNext("r3"));
            Assert.Equal("r2", recommend.GetPrv("r3").id);
            Assert.Null(recommend.GetPrv("r1"));
            Assert.Null(recommend.GetNext("unknown"));
            Assert.Null(recommend.GetPrv("unknown"));
            Assert.Equal("r1", recommend.GetFirst().id);
            Assert.Equal("r3", recommend.GetLast().id);

            // GetAllItem returns a copy: clearing it leaves the manager's three items.
            recommend.GetAllItem().Clear();
            Assert.Equal(3, recommend.GetAllItem().Count);

            // A null list empties the manager, and both ends then come back null.
            recommend.NewInit(null, null);
            Assert.Null(recommend.GetFirst());
            Assert.Null(recommend.GetLast());
        }

        [Fact]
        public void NewIdIsTheFirstFreshOneThePreviousListLacked()
        {
            // r3 and r4 are both absent from the previous list; r3 is expected because it comes
            // first in the new one.
            RecommendMgr.Instance().NewInit(TestSupport.Infos("r1", "r3", "r4"), TestSupport.Infos("r1", "r2"));
            Assert.Equal("r3", RecommendMgr.Instance().GetNewId());

            // The same ids in another order count as nothing new.
            RecommendMgr.Instance().NewInit(TestSupport.Infos("r1", "r2"), TestSupport.Infos("r2", "r1"));
            Assert.Equal("", RecommendMgr.Instance().GetNewId());
        }

        [Fact]
        public void WallpaperThatLeftTheRecommendationsIsKeptAsFavourite()
        {
            RecommendMgr.Instance().NewInit(TestSupport.Infos("r3"), TestSupport.Infos("r2"));

            // r9 is in neither list and r2 only in the previous one; only a wallpaper that left
            // the recommendations is collected.
            Assert.False(RecommendMgr.Instance().TryCollectOld("r9"));
            Assert.True(RecommendMgr.Instance().TryCollectOld("r2"));
            Assert.True(CollectMgr.Instance().IsCollected("r2"));
            CollectMgr.Instance().RemoveItem("r2");
        }
    }

    public class CollectMgrTests
    {
        public CollectMgrTests()
        {
            TestSupport.InitEventsHere();
            TestSupport.OnDisk("c1", "c2");
            RecommendMgr.Instance().NewInit(TestSupport.Infos("c2"), null);
        }

        [Fact]
        public void FavouritesAreSavedAndLoadedAgain()
        {
            int updates = 0;
            int id = EventMgr.Instance().register_event_recver("UPDATE_COLLECT", () => updates++, true);
            CollectMgr.Instance().CollectItem(new WallPaperItem(TestSupport.Info("c1")));
            // The second CollectItem with the same id adds nothing and sends no second
            // UPDATE_COLLECT.
            CollectMgr.Instance().CollectItem(new WallPaperItem(TestSupport.Info("c1")));
            EventMgr.Instance().unregister_event_recver("UPDATE_COLLECT", id);

            // Init reloads favourites from what was saved, so the checks below see the saved form,
            // title and Poster address as preview_url included.
            CollectMgr.Instance().Init();

            Assert.Equal(1, updates);
            Assert.Equal(1, CollectMgr.Instance().CollectNumber());
            WallPaperItem loaded = CollectMgr.Instance().GetAllItem()[0];
            Assert.Equal("c1", loaded.id);
            Assert.Equal("标题c1", loaded.title);
            Assert.Equal("https://files.example/c1/preview.mp4", loaded.preview_url);
            // Clearing the returned list leaves the manager's favourites, so IsCollected still
            // finds c1.
            CollectMgr.Instance().GetAllItem().Clear();
            Assert.True(CollectMgr.Instance().IsCollected("c1"));
            CollectMgr.Instance().RemoveItem("c1");
        }

        [Fact]
        public void RemovalDeletesFilesUnlessStillRecommended()
        {
            WallPaperItem c1 = new WallPaperItem(TestSupport.Info("c1"));
            WallPaperItem c2 = new WallPaperItem(TestSupport.Info("c2"));
            CollectMgr.Instance().CollectItem(c1);
            CollectMgr.Instance().CollectItem(c2);

            // c1 is not recommended, so removing it deletes its video cache; c2 is still in the
            // list set in the constructor, so its files stay.
            CollectMgr.Instance().RemoveItem("c1");
            CollectMgr.Instance().RemoveItem("c2");

            Assert.False(CollectMgr.Instance().IsCollected("c1"));
            Assert.False(CollectMgr.Instance().IsCollected("c2"));
            Assert.False(File.Exists(c1.video_cache));
            Assert.True(c2.ExistFile());
        }
    }
}
