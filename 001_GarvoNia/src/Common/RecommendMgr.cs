using System.Collections.Generic;

namespace GarvoNia.Common
{
    /// <summary>
    /// The recommended list from the feed.
    /// </summary>
    public class RecommendMgr
    {
        private static RecommendMgr _instance;

        public static RecommendMgr Instance()
        {
            if (_instance == null)
            {
                _instance = new RecommendMgr();
            }
            return _instance;
        }

        /// <summary>
        /// The recommendations that the tab shows and downloads first.
        /// </summary>
        public const int SHOW_COUNT = 6;

        private List<WallPaperItem> m_items = new List<WallPaperItem>();
        private List<WallPaperItem> m_olds = new List<WallPaperItem>();
        private List<string> m_newIds = new List<string>();

        /// <summary>
        /// fresh: the feed's answer (or the cached one); previous: the list before it. Either may be
        /// null. With no previous list no recommendation counts as new.
        /// </summary>
        public void NewInit(WallPaperInfos fresh, WallPaperInfos previous)
        {
            List<WallPaperItem> items = new List<WallPaperItem>();
            List<WallPaperItem> olds = new List<WallPaperItem>();
            List<string> newIds = new List<string>();
            HashSet<string> oldIds = new HashSet<string>();
            if (previous != null && previous.result != null)
            {
                foreach (WallPaperInfo info in previous.result)
                {
                    olds.Add(new WallPaperItem(info));
                    oldIds.Add(info.id);
                }
            }
            if (fresh != null && fresh.result != null)
            {
                foreach (WallPaperInfo info in fresh.result)
                {
                    items.Add(new WallPaperItem(info));
                    if (previous != null && !oldIds.Contains(info.id))
                    {
                        newIds.Add(info.id);
                    }
                }
            }
            m_items = items;
            m_olds = olds;
            m_newIds = newIds;

            // 下载前六个还没有的壁纸，全部下载好后通知 DOWNLOADED_NEW
            List<WallPaperItem> toDownload = items.GetRange(0, System.Math.Min(SHOW_COUNT, items.Count)).FindAll(item => !item.ExistFile());
            if (toDownload.Count == 0)
            {
                EventMgr.Instance().send_event("DOWNLOADED_NEW");
                return;
            }
            int left = toDownload.Count;
            bool allDone = true;
            foreach (WallPaperItem item in toDownload)
            {
                item.DownLoadAll((int count) =>
                {
                    allDone &= count == 3;
                    if (--left == 0 && allDone)
                    {
                        EventMgr.Instance().send_event("DOWNLOADED_NEW");
                    }
                });
            }
        }

        public List<WallPaperItem> GetAllItem()
        {
            return new List<WallPaperItem>(m_items);
        }

        public WallPaperItem GetNext(string id)
        {
            int index = m_items.FindIndex(item => item.id == id);
            return index < 0 || index + 1 >= m_items.Count ? null : m_items[index + 1];
        }

        public WallPaperItem GetPrv(string id)
        {
            int index = m_items.FindIndex(item => item.id == id);
            return index <= 0 ? null : m_items[index - 1];
        }

        public WallPaperItem GetFirst()
        {
            return m_items.Count == 0 ? null : m_items[0];
        }

        public WallPaperItem GetLast()
        {
            return m_items.Count == 0 ? null : m_items[m_items.Count - 1];
        }

        /// <summary>
        /// The first fresh recommendation that the previous list did not have, "" when none.
        /// </summary>
        public string GetNewId()
        {
            return m_newIds.Count == 0 ? "" : m_newIds[0];
        }

        /// <summary>
        /// Keeps the wallpaper id, gone from the recommendations, by collecting it from the
        /// previous list. False when the previous list does not have it.
        /// </summary>
        public bool TryCollectOld(string id)
        {
            WallPaperItem old = m_olds.Find(item => item.id == id);
            if (old == null)
            {
                return false;
            }
            CollectMgr.Instance().CollectItem(old);
            return true;
        }
    }
}
