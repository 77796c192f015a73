using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarvoNia.Dialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarvoNia.Common
{
    /// <summary>
    /// The favourites, saved in collect.json in the cache folder.
    /// </summary>
    public class CollectMgr
    {
        /// <summary>
        /// Created on first use, and the constructor loads the file, so the list is filled before
        /// any caller sees it.
        /// </summary>
        private static CollectMgr _instance;

        public static CollectMgr Instance()
        {
            if (_instance == null)
            {
                _instance = new CollectMgr();
            }
            return _instance;
        }

        /// <summary>
        /// Checked only when adding; Init loads every entry in the file, so a longer saved list
        /// stays whole.
        /// </summary>
        public const int MAX_COLLECT = 20;

        private List<WallPaperItem> m_items;

        /// <summary>
        /// Loaded at once, so a save before Init never writes an empty list over the file.
        /// </summary>
        private CollectMgr()
        {
            Init();
        }

        private string CollectFile
        {
            get { return MHCommon.WallPaperTempPath + "collect.json"; }
        }

        /// <summary>
        /// Loads the saved favourites.
        /// </summary>
        public void Init()
        {
            // Reset before anything else, so a missing or broken file leaves an empty list, never
            // null. Entries read before a parse error stay.
            m_items = new List<WallPaperItem>();
            if (!File.Exists(CollectFile))
            {
                return;
            }
            try
            {
                foreach (JToken token in JArray.Parse(File.ReadAllText(CollectFile)))
                {
                    // A missing key gives a null field, since casting a null token to string
                    // yields null.
                    m_items.Add(new WallPaperItem((string)token["id"], (string)token["title"], (string)token["icon_url"], (string)token["video_url"], (string)token["preview_url"]));
                }
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite("load collect fail: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds item unless it is there; at the limit the user is told instead.
        /// </summary>
        public void CollectItem(WallPaperItem item)
        {
            // The duplicate check comes first, so collecting an item already saved never shows the
            // limit message.
            if (IsCollected(item.id))
            {
                return;
            }
            if (m_items.Count >= MAX_COLLECT)
            {
                ShowLimit();
                return;
            }
            m_items.Add(item);
            SaveCollect(true);
        }

        private void ShowLimit()
        {
            ComMessageBox.Instance().Show("收藏数量限制");
        }

        /// <summary>
        /// Removes the favourite id, and its downloaded files unless it is still recommended.
        /// </summary>
        public void RemoveItem(string id)
        {
            WallPaperItem item = m_items.Find(x => x.id == id);
            if (item == null)
            {
                return;
            }
            m_items.Remove(item);
            if (RecommendMgr.Instance().GetAllItem().Find(x => x.id == id) == null)
            {
                foreach (string path in new[] { item.icon_path, item.preview_path, item.video_path })
                {
                    try
                    {
                        // A missing file does not throw; a null path throws, and that is logged
                        // like any other failure.
                        File.Delete(path);
                    }
                    catch (Exception ex)
                    {
                        LogWriter.LogWrite("delete " + path + " faild: " + ex.Message);
                    }
                }
            }
            SaveCollect(true);
        }

        public bool IsCollected(string id)
        {
            return m_items.Exists(item => item.id == id);
        }

        public int CollectNumber()
        {
            return m_items.Count;
        }

        public List<WallPaperItem> GetAllItem()
        {
            // A copy, so callers cannot change the favourites without a save.
            return new List<WallPaperItem>(m_items);
        }

        /// <summary>
        /// Writes the favourites; notify sends UPDATE_COLLECT.
        /// </summary>
        public void SaveCollect(bool notify)
        {
            try
            {
                Directory.CreateDirectory(MHCommon.WallPaperTempPath);
                // Only these five fields are written, the same ones Init reads back.
                var saved = m_items.Select(item => new { item.id, item.title, item.icon_url, item.video_url, item.preview_url });
                File.WriteAllText(CollectFile, JsonConvert.SerializeObject(saved, Formatting.Indented));
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite("save collect fail: " + ex.Message);
            }
            // The event goes out even when the write failed.
            if (notify)
            {
                EventMgr.Instance().send_event("UPDATE_COLLECT");
            }
        }
    }
}
