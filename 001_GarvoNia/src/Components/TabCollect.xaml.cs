/*
 * Lists the collected wallpapers, four to a page, in fixed rows declared in XAML. Each row's
 * controls are grouped into an ItemInstance, and all slot indexes are turned into list indexes
 * through cur_page. UpdateInfo reloads the list from CollectMgr, works out the page count, clamps
 * the current page and redraws the page. It runs again whenever the UPDATE_COLLECT or
 * RENDER_CHANGE event fires. The use and delete buttons pass their row number to render_wp or
 * delete_wp.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GarvoNia.Common;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace GarvoNia.Components
{
    /// <summary>
    /// Collect tab
    /// </summary>
    public partial class TabCollect : UserControl
    {
        /// <summary>
        /// The controls of one of the four row slots, so each row can be filled by index.
        /// </summary>
        private class ItemInstance
        {
            public Image icon;
            public Label title;
            public Label size;
            public Button use;
            public Button del;
        }

        /// <summary>
        /// Zero-based page index. max_page is a count, so valid pages run from 0 to max_page - 1.
        /// </summary>
        int cur_page;
        int max_page;
        int cur_count;
        List<WallPaperItem> mWallpapers;
        List<ItemInstance> mInsts;
        List<Grid> mGrids;

        public TabCollect()
        {
            InitializeComponent();
            Init();
        }

        private void Init()
        {
            mWallpapers = new List<WallPaperItem>();
            mInsts = new List<ItemInstance>();
            ItemInstance item0 = new ItemInstance();
            item0.icon = imgShow0;
            item0.title = lbl_title0;
            item0.size = lbl_size0;
            item0.use = btn_use0;
            item0.del = btn_del0;
            mInsts.Add(item0);
            ItemInstance item1 = new ItemInstance();
            item1.icon = imgShow1;
            item1.title = lbl_title1;
            item1.size = lbl_size1;
            item1.use = btn_use1;
            item1.del = btn_del1;
            mInsts.Add(item1);
            ItemInstance item2 = new ItemInstance();
            item2.icon = imgShow2;
            item2.title = lbl_title2;
            item2.size = lbl_size2;
            item2.use = btn_use2;
            item2.del = btn_del2;
            mInsts.Add(item2);
            ItemInstance item3 = new ItemInstance();
            item3.icon = imgShow3;
            item3.title = lbl_title3;
            item3.size = lbl_size3;
            item3.use = btn_use3;
            item3.del = btn_del3;
            mInsts.Add(item3);

            mGrids = new List<Grid>();
            mGrids.Add(gd_wp0);
            mGrids.Add(gd_wp1);
            mGrids.Add(gd_wp2);
            mGrids.Add(gd_wp3);

            // Both events rebuild the whole list, so a change to the collection or to the active
            // render shows up in the buttons and labels.
            EventMgr.Instance().register_event_recver("UPDATE_COLLECT", UpdateInfo, true);
            EventMgr.Instance().register_event_recver("RENDER_CHANGE", UpdateInfo, true);
        }

        /// <summary>
        /// After loading, reapplies the wallpaper whose id is stored under "recent", if it is still
        /// in the collection.
        /// </summary>
        public void InitCollectInfo()
        {
            UpdateInfo();
            string cur = Config.Instance().GetStringValue("recent");
            for (int i = 0; i < mWallpapers.Count; i++)
            {
                if (mWallpapers[i].id == cur)
                {
                    RenderMgr.Instance().Render(mWallpapers[i], false);
                    break;
                }
            }
        }

        /// <summary>
        /// When the collection is empty, only the empty panel is shown and max_page and cur_page
        /// keep their old values.
        /// </summary>
        public void UpdateInfo()
        {
            mWallpapers.Clear();
            cur_count = CollectMgr.Instance().CollectNumber();
            if (cur_count > 0)
            {
                gd_has.Visibility = Visibility.Visible;
                gd_empty.Visibility = Visibility.Collapsed;

                // Ceiling division by four. For example 9 items gives (8 / 4) + 1 = 3 pages, and
                // deleting down to 8 items gives 2 pages, which pulls a cur_page of 2 back to 1.
                max_page = (cur_count - 1) / 4 + 1;
                if (cur_page >= max_page)
                    cur_page = max_page - 1;

                lbl_num.Content = cur_count.ToString();
                mWallpapers = CollectMgr.Instance().GetAllItem();
                update_page(cur_page);
            }
            else
            {
                gd_has.Visibility = Visibility.Collapsed;
                gd_empty.Visibility = Visibility.Visible;
            }
        }

        private void update_page(int page)
        {
            if (page > max_page)
                cur_page = max_page;
            else
                cur_page = page;

            lbl_page.Content = (cur_page + 1).ToString() + "/" + max_page.ToString();
            // Rows to show on this page. With 9 items, page 2 gives min(9 - 8, 4) = 1, so only row
            // 0 is visible and rows 1 to 3 are collapsed.
            int valid = Math.Min(cur_count - cur_page * 4, 4);
            for (int i = 0; i < 4; i++)
            {
                if (i < valid)
                {
                    mGrids[i].Visibility = Visibility.Visible;
                    this.set_item_info(i, mWallpapers[i + cur_page * 4]);
                }
                else
                    mGrids[i].Visibility = Visibility.Collapsed;
            }
        }

        private void set_item_info(int index, WallPaperItem wp)
        {
            // The icon may arrive asynchronously. The row remembers the id it shows, so a late
            // callback leaves a row that is now showing another item alone.
            mInsts[index].icon.Tag = wp.id;
            WallPaperItem.GotCallback bitmapcb = (string localpath) =>
            {
                // An empty or null path leaves the previous image in place.
                if (null != localpath && localpath != "" && Equals(mInsts[index].icon.Tag, wp.id))
                {
                    BitmapImage bitmapIcon = new BitmapImage(new Uri(localpath));
                    mInsts[index].icon.Source = bitmapIcon;
                }
            };
            wp.TryGetPath("icon", bitmapcb);

            mInsts[index].title.Content = "•" + wp.title;
            // The wallpaper now rendering cannot be used again or deleted, and its size label is
            // hidden.
            if (RenderMgr.Instance().getRender() == wp.id)
            {
                mInsts[index].use.IsEnabled = false;
                mInsts[index].del.IsEnabled = false;
                mInsts[index].size.Visibility = Visibility.Collapsed;
            }
            else
            {
                mInsts[index].use.IsEnabled = true;
                mInsts[index].del.IsEnabled = true;
                // Size is shown in MiB with one decimal place. For example 3,145,728 bytes shows
                // as 3.0.
                mInsts[index].size.Content = string.Format("(占用空间{0:N1}M)", wp.GetSize() / (1024.0 * 1024.0));
                mInsts[index].size.Visibility = Visibility.Visible;
            }
        }

        private void render_wp(int index)
        {
            // The slot index is relative to the page. On page 1, slot 2 refers to mWallpapers[6].
            RenderMgr.Instance().Render(mWallpapers[cur_page * 4 + index], false);
            LogWriter.LogWrite("Open Render~");
            RenderMgr.Instance().StartRender();
            // Records that rendering is on, in addition to starting it.
            Config.Instance().SetBoolValue("open_render", true);
        }

        private void delete_wp(int index)
        {
            // Only CollectMgr is changed here. The on-screen list is rebuilt only when UpdateInfo
            // runs.
            CollectMgr.Instance().RemoveItem(mWallpapers[cur_page * 4 + index].id);
        }

        #region callback
        /// <summary>
        /// Both page buttons clamp to the range 0 to max_page - 1, so clicking past either end
        /// redraws the same page.
        /// </summary>
        private void on_click_prv(object sender, System.EventArgs e)
        {
            update_page(Math.Max(cur_page - 1, 0));
        }

        private void on_click_next(object sender, System.EventArgs e)
        {
            update_page(Math.Min(cur_page + 1, (max_page - 1)));
        }

        private void on_click_use0(object sender, System.EventArgs e)
        {
            render_wp(0);
        }
        private void on_click_use1(object sender, System.EventArgs e)
        {
            render_wp(1);
        }
        private void on_click_use2(object sender, System.EventArgs e)
        {
            render_wp(2);
        }
        private void on_click_use3(object sender, System.EventArgs e)
        {
            render_wp(3);
        }

        private void on_click_del0(object sender, System.EventArgs e)
        {
            delete_wp(0);
        }
        private void on_click_del1(object sender, System.EventArgs e)
        {
            delete_wp(1);
        }
        private void on_click_del2(object sender, System.EventArgs e)
        {
            delete_wp(2);
        }
        private void on_click_del3(object sender, System.EventArgs e)
        {
            delete_wp(3);
        }
        #endregion
    }
}
