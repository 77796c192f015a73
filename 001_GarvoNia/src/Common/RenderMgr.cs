using System.Text;
using GarvoNia.Interfaces;

namespace GarvoNia.Common
{
    /// <summary>
    /// The wallpaper in use and the renderer that shows it.
    /// </summary>
    public class RenderMgr
    {
        private static RenderMgr _instance;

        public static RenderMgr Instance()
        {
            if (_instance == null)
            {
                _instance = new RenderMgr();
            }
            return _instance;
        }

        private WallPaperItem m_item;

        /// <summary>
        /// Makes item the wallpaper in use. force renders it again when it is already in use.
        /// </summary>
        public void Render(WallPaperItem item, bool force)
        {
            if (item == null || (!force && m_item != null && m_item.id == item.id))
            {
                return;
            }
            m_item = item;
            Config.Instance().SetStringValue("recent", item.id);
            item.TryGetPath("video", (string path) =>
            {
                // 下载期间又换了壁纸则不再设置
                if (path != null && m_item == item)
                {
                    WallpaperRenderInterface.Instance().Render(Encoding.UTF8.GetBytes(path));
                }
            });
            EventMgr.Instance().send_event("RENDER_CHANGE");
        }

        public string getRender()
        {
            return m_item == null ? "" : m_item.id;
        }

        /// <summary>
        /// Starts the renderer; once it has started, it shows the wallpaper in use.
        /// </summary>
        public void StartRender()
        {
            if (WallpaperRenderInterface.Instance().IsRunning())
            {
                return;
            }
            WallpaperRenderInterface.Instance().Start();
            if (m_item != null)
            {
                Render(m_item, true);
            }
        }

        public void StopRender()
        {
            WallpaperRenderInterface.Instance().CloseWallPaper();
        }
    }
}
