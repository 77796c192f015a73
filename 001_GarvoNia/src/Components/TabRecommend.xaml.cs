/*
 * Drives a recommended-wallpaper tab with six slots. It loads the recommended items, starts
 * downloads for files that are missing, and shows each slot's icon and video preview. Picking a
 * slot plays its preview through two media players, and the opacity of media_previewer1 is
 * animated to cross-fade between them. While a fade runs, switch_lock and the main window's hit
 * testing block further input. Init_Preview_Info picks the starting slot from the stored recent
 * id, a new id from RecommendMgr or a daily advance. Download callbacks call switch_preview and
 * Init_Preview_Icon again once files arrive, and RENDER_CHANGE, DOWNLOADED_NEW and NEW_DAY
 * receivers keep the buttons, markers and auto-turn in step.
 */
using GarvoNia.Common;
using GarvoNia.Dialogs;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;



namespace GarvoNia.Components
{
    /// <summary>
    /// TabRecommend.xaml 的交互逻辑
    /// </summary>
    public partial class TabRecommend : UserControl
    {
        /// <summary>
        /// Per-slot flag. It is set when the slot's files already exist, or when its download
        /// callback reports a count of at least 3. switch_preview and Init_Preview_Icon skip slots
        /// that are still false.
        /// </summary>
        private List<bool> mCompleted;
        /// <summary>
        /// Set from the start of a cross-fade until a fade's Completed handler, or a null preview
        /// path, clears it. switch_preview ignores calls while it is set.
        /// </summary>
        private bool switch_lock;
        
        /// <summary>
        /// The three slot lists are filled in the same order, so index i refers to the same slot in
        /// each. They hold six entries, which bounds every slot index used with them.
        /// </summary>
        private List<Button> mPreviews;
        private List<Canvas> mUsings;
        /// <summary>
        /// Placeholder images shown on a slot while its download is pending.
        /// </summary>
        private List<Image> mTemps;
        private List<WallPaperItem> mWallpapers;

        /// <summary>
        /// The slot chosen for preview. It may point at a slot that is still downloading, and that
        /// slot's download callback then finishes the switch.
        /// </summary>
        private int curPreview;
        /// <summary>
        /// Which player takes the next clip. With 0, the clip loads into media_previewer0 and
        /// media_previewer1 fades out; with 1, it loads into media_previewer1, which fades in. -1
        /// means nothing has played yet, so the first clip goes into media_previewer0 with no
        /// animation.
        /// </summary>
        private int curMedia = -1;
        /// <summary>
        /// Slot last sent to the renderer by render_preview. update_show and render_next declare
        /// local strings of the same name that shadow this field.
        /// </summary>
        private int curRender;
        /// <summary>
        /// Receiver id returned when NEW_DAY is registered, or -1 when it is not registered. It
        /// stops open_auto_turn from registering twice.
        /// </summary>
        private int turn_event_id;
        /// <summary>
        /// Set once Init_Preview_Icon has run, so that later download completions refresh the icons
        /// themselves.
        /// </summary>
        private bool init_preview;

        /// <summary>
        /// Only media_previewer1's opacity is animated: it appears over 0.75 s and disappears over
        /// 0.3 s.
        /// </summary>
        private Storyboard anim_appear = new Storyboard();
        private Storyboard anim_disappear = new Storyboard();
        private DoubleAnimation line_appear = new DoubleAnimation();
        private DoubleAnimation line_disappear = new DoubleAnimation();

        /// <summary>
        /// True until the first Init_Preview_Info call registers the RENDER_CHANGE and
        /// DOWNLOADED_NEW receivers, so later calls do not register them again.
        /// </summary>
        private bool first = true;
        public TabRecommend()
        {
            this.InitializeComponent();
            this.Init();
        }

        /// <summary>
        /// Builds the slot lists from the named XAML elements and sets up the two fade storyboards
        /// and their handlers. Every other method indexes these lists, so this must run first.
        /// </summary>
        private void Init()
        {
            mPreviews = new List<Button>();
            mPreviews.Add(img_rec0);
            mPreviews.Add(img_rec1);
            mPreviews.Add(img_rec2);
            mPreviews.Add(img_rec3);
            mPreviews.Add(img_rec4);
            mPreviews.Add(img_rec5);

            mUsings = new List<Canvas>();
            mUsings.Add(cv_using0);
            mUsings.Add(cv_using1);
            mUsings.Add(cv_using2);
            mUsings.Add(cv_using3);
            mUsings.Add(cv_using4);
            mUsings.Add(cv_using5);

            mTemps = new List<Image>();
            mTemps.Add(img_temp0);
            mTemps.Add(img_temp1);
            mTemps.Add(img_temp2);
            mTemps.Add(img_temp3);
            mTemps.Add(img_temp4);
            mTemps.Add(img_temp5);

            // All six slots start as incomplete, and Init_Preview_Info sets the real state for the
            // slots it loads.
            mCompleted = new List<bool>();
            mCompleted.Add(false);
            mCompleted.Add(false);
            mCompleted.Add(false);
            mCompleted.Add(false);
            mCompleted.Add(false);
            mCompleted.Add(false);

            mWallpapers = new List<WallPaperItem>();

            // In-use markers stay hidden until update_show finds the slot whose id matches the
            // renderer.
            foreach (Canvas item in mUsings)
            {
                item.Visibility = Visibility.Hidden;
            }

            this.turn_event_id = -1;

            // HoldEnd keeps the final opacity after each storyboard ends. media_previewer1 stays
            // fully shown after appearing, or transparent after disappearing, until switch_preview
            // sets its opacity again.
            this.line_appear.From = 0;
            this.line_appear.To = 1;
            this.line_appear.Duration = new Duration(TimeSpan.FromSeconds(0.75));
            this.line_appear.FillBehavior = FillBehavior.HoldEnd;
            this.line_appear.AutoReverse = false;
            this.anim_appear.Children.Add(line_appear);
            Storyboard.SetTarget(this.line_appear, media_previewer1);
            Storyboard.SetTargetProperty(line_appear, new PropertyPath("Opacity"));

            this.line_disappear.From = 1;
            this.line_disappear.To = 0;
            this.line_disappear.Duration = new Duration(TimeSpan.FromSeconds(0.3));
            this.line_disappear.FillBehavior = FillBehavior.HoldEnd;
            this.line_disappear.AutoReverse = false;
            this.anim_disappear.Children.Add(line_disappear);
            Storyboard.SetTarget(this.line_disappear, media_previewer1);
            Storyboard.SetTargetProperty(line_disappear, new PropertyPath("Opacity"));

            // Both Completed handlers finish a fade the same way: they hide and stop the player
            // holding the old clip, flip curMedia to that player so it takes the next clip, and
            // restore input. Example: with curMedia 1, the new clip fades in on media_previewer1;
            // on completion media_previewer0 is stopped and curMedia becomes 0.
            this.line_appear.Completed += (object d, EventArgs e) =>
            {
                if (this.curMedia == 0)
                {
                    media_previewer1.Visibility = Visibility.Hidden;
                    media_previewer1.Stop();
                    this.curMedia = 1;
                }
                else
                {
                    media_previewer0.Visibility = Visibility.Hidden;
                    media_previewer0.Stop();
                    this.curMedia = 0;
                }

                switch_lock = false;
                Application.Current.MainWindow.IsHitTestVisible = true;
            };

            // With curMedia 0, the old clip in media_previewer1 has just faded out, so that player
            // is stopped and becomes the next target (curMedia 1).
            this.line_disappear.Completed += (object d, EventArgs e) =>
            {
                if (this.curMedia == 0)
                {
                    media_previewer1.Visibility = Visibility.Hidden;
                    media_previewer1.Stop();
                    this.curMedia = 1;
                }
                else
                {
                    media_previewer0.Visibility = Visibility.Hidden;
                    media_previewer0.Stop();
                    this.curMedia = 0;
                }

                switch_lock = false;
                Application.Current.MainWindow.IsHitTestVisible = true;
            };
        }

        /// <summary>
        /// Rebuilds slot state from RecommendMgr and picks the slot to preview and render. It first
        /// matches the auto-turn checkbox and subscription to the stored setting. It then loads the
        /// items, starts downloads for missing files and works out a target slot.
        /// </summary>
        public void Init_Preview_Info()
        {
            string recent;
            int target;
            if (Config.Instance().GetBoolValue("autoturn"))
            {
                
                cb_turn.IsChecked = true;
                open_auto_turn();
            }
            else
            {
                cb_turn.IsChecked = false;
                close_auto_turn();
            }

            // Replaces the list with RecommendMgr's current items. Only the first
            // RecommendMgr.SHOW_COUNT of them become slots.
            recent = Config.Instance().GetStringValue("recent");
            target = -1;
            this.mWallpapers.Clear();
            this.mWallpapers = RecommendMgr.Instance().GetAllItem();
            for (int i = 0; i < this.mWallpapers.Count && i < RecommendMgr.SHOW_COUNT; ++i)
            {
                int curIndex = i;
                if (!this.mWallpapers[i].ExistFile())
                {
                    // A C# for loop shares one i across iterations, so curIndex is copied per
                    // iteration. Each callback then updates its own slot rather than the final
                    // value of i.
                    WallPaperItem.DownloadCallback ddel = (int count) =>
                    {
                        // Reports below 3 are ignored. The slot counts as downloaded only from a
                        // count of 3 upward.
                        if (count < 3)
                        {
                            return;
                        }
                        mTemps[curIndex].Visibility = Visibility.Visible;
                        mCompleted[curIndex] = true;

                        // If the user picked this slot while it was downloading, the deferred
                        // switch happens now.
                        if (this.curPreview == curIndex)
                        {
                            this.switch_preview(curIndex);
                        }

                        // Before Init_Preview_Icon first runs, completion only marks the slot;
                        // that first call then loads the icon from the flag.
                        if (this.init_preview)
                        {
                            this.Init_Preview_Icon();
                        }
                    };

                    // The placeholder stays up and the slot counts as incomplete until the
                    // callback above reports completion.
                    mTemps[i].Visibility = Visibility.Visible;
                    mCompleted[i] = false;
                    this.mWallpapers[i].DownLoadAll(ddel, false);
                }
                else
                {
                    mTemps[i].Visibility = Visibility.Hidden;
                    mCompleted[i] = true;
                }
   
            }

            
            // If several shown items carry the recent id, the last match wins.
            for (int i = 0; i < this.mWallpapers.Count && i < RecommendMgr.SHOW_COUNT; ++i)
            {

                if (this.mWallpapers[i].id == recent)
                {
                    target = i;
                }
            }

            // On the first call only, receivers are registered that rerun this method, and the
            // icon setup once icons exist, each time DOWNLOADED_NEW fires.
            if (first)
            {
                EventMgr.Instance().register_event_recver("RENDER_CHANGE", this.on_render_change, true);
                EventMgr.Instance().register_event_recver("DOWNLOADED_NEW", () =>
                {
                    Init_Preview_Info();
                    if (init_preview)
                    {
                        Init_Preview_Icon();
                    }
                }, true);
                first = false;
            }
            int last_day = Config.Instance().GetIntValue("last_day");
            DateTime now = DateTime.Now;
            // Today is read as an eight-digit year-month-day integer so it can be compared with
            // last_day. The local last_day keeps the value read before the store below, so the
            // later checks in this call still see the change of day.
            int day = int.Parse(now.ToString("yyyyMMdd"));

            if (day != last_day)
            {

                Config.Instance().SetIntValue("last_day", day);
                
            }

            if (Config.Instance().GetBoolValue("autoturn"))
            {
                // A non-empty new id from RecommendMgr takes priority. If no shown slot carries
                // it, target stays on the recent slot.
                string newid = RecommendMgr.Instance().GetNewId();
                if (newid != "")
                {
                    
                    for (int i = 0; i < this.mWallpapers.Count && i < RecommendMgr.SHOW_COUNT; ++i)
                    {
                        if (this.mWallpapers[i].id == newid)
                        {
                            target = i;
                        }
                    }
                }
                else if (day != last_day && Config.Instance().GetBoolValue("autoturn") && this.mWallpapers.Count > 0)
                {
                    // On a new day with no new id, the target moves one slot forward and wraps
                    // around. Example: with four shown slots and recent at slot 3, (3+1)%4 gives
                    // 0; with no recent match, -1 becomes 0.
                    target = (target + 1) % System.Math.Min(RecommendMgr.SHOW_COUNT, this.mWallpapers.Count);
                }
            }

            // A slot that was found is both previewed and sent to the renderer.
            if (target > -1)
            {

                switch_preview(target);
                render_preview(target);
            }

            else
            {
                // No shown slot matched. Here target = 0 only records that the recent id is among
                // the collected items, and in that case nothing is rendered.
                List<WallPaperItem> mCollects = CollectMgr.Instance().GetAllItem();
                for (int i = 0; i < mCollects.Count; ++i)
                {
                    if (mCollects[i].id == recent)
                    {

                        target = 0;
                        break;
                    }
                        
                }
                // If the recent id is neither collected nor accepted by TryCollectOld, slot 0 is
                // rendered. Slot 0 is previewed in every case of this branch.
                if (target < 0 && !RecommendMgr.Instance().TryCollectOld(recent)) 
                {
                    this.render_preview(0);
                }
            
                switch_preview(0);
            }

        }

        /// <summary>
        /// Loads each completed slot's icon into its button, shows the button and hides the
        /// placeholder. Slots still downloading are skipped; their callback calls this again once
        /// init_preview is set.
        /// </summary>
        public void Init_Preview_Icon()
        {
            for(int i = 0; i < this.mWallpapers.Count && i < RecommendMgr.SHOW_COUNT; ++i)
            {
                int curIndex = i;
                WallPaperItem.GotCallback cb = (string localpath) =>
                {
                    if (localpath != null)
                    {
                        BitmapImage bi = new BitmapImage(new Uri(localpath));
                        // The icon Image is reached by walking the button's visual tree: its first
                        // child, that child's first child, then that element's second child. This
                        // path depends on the button template's layout.
                        Image img1 = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(mPreviews[curIndex],0),0),1) as Image;
                        img1.Source = bi;
                        mPreviews[curIndex].Visibility = Visibility.Visible;
                        mTemps[curIndex].Visibility = Visibility.Hidden;
                    }
                };

                if (this.mCompleted[i])
                {
                    this.mWallpapers[i].TryGetPath("icon", cb); 
                }
            }

            this.init_preview = true;
        }

        /// <summary>
        /// Shows a slot's preview video. For a downloaded slot it locks input, disables that slot's
        /// button and enables the others, then asks the item for its preview path. The callback
        /// runs the cross-fade and updates the title and buttons.
        /// </summary>
        public void switch_preview(int index)
        {
            // Calls that arrive during a fade are dropped, not queued.
            if (switch_lock == true)
                return;

            // An index past the loaded items is ignored, which covers an empty list.
            if (index >= this.mWallpapers.Count)
                return;

            // The slot is still downloading, so only the waiting image is shown and the current
            // preview stays until its download callback switches to the slot picked here.
            if (mCompleted[index] == false)
            {
                media_temp.Visibility = Visibility.Visible;
                this.curPreview = index;
                return;
            }

            media_temp.Visibility = Visibility.Hidden;

            // Input to the whole main window stays blocked until a fade's Completed handler, the
            // first-clip branch or a null path re-enables it.
            switch_lock = true;
            Application.Current.MainWindow.IsHitTestVisible = false;

            this.curPreview = index;

            for (int i = 0; i < this.mPreviews.Count; ++i)
            {
                mPreviews[i].IsEnabled = i != index;
            }

            // With no path, the lock is released at the end of this callback. With a path, it is
            // released by the fade handlers, or at once for the very first clip.
            WallPaperItem.GotCallback cb = (string localpath) =>
            {
                if (localpath != null)
                {
                    // With curMedia 0, the new clip goes to media_previewer0 while
                    // media_previewer1, paused on the old clip at full opacity, is faded out.
                    if (this.curMedia == 0)
                    {
                        media_previewer1.Pause();
                        media_previewer0.Source = new Uri(localpath);
                        media_previewer0.Play();
                        media_previewer1.Visibility = Visibility.Visible;
                        media_previewer0.Visibility = Visibility.Visible;
                        media_previewer1.Opacity = 1;
                    }
                    else if (this.curMedia == 1)
                    {
                        // With curMedia 1, the old clip in media_previewer0 is paused and the new
                        // clip goes to media_previewer1, which starts transparent and then fades
                        // in.
                        media_previewer0.Pause();
                        media_previewer1.Source = new Uri(localpath);
                        media_previewer1.Play();
                        media_previewer1.Visibility = Visibility.Visible;
                        media_previewer0.Visibility = Visibility.Visible;
                        media_previewer1.Opacity = 0;
                    }
                    else 
                    {
                        // For the first clip, media_previewer0 plays directly and media_previewer1
                        // is made transparent.
                        media_previewer0.Source = new Uri(localpath);
                        media_previewer0.Play();
                        media_previewer1.Opacity = 0;
                    }

                    if (this.curMedia == 0)
                    {
                        anim_disappear.Begin();
                    }
                    else if (this.curMedia == 1)
                    {
                        anim_appear.Begin();
                    }
                    else
                    {
                        // No fade runs for the first clip, so curMedia moves to 1 and the lock is
                        // released at once.
                        this.curMedia = 1;
                        switch_lock = false;
                        Application.Current.MainWindow.IsHitTestVisible = true;
                    }

                    string title = "";
                    
                    // Titles of one to six characters are padded with newlines before and after;
                    // any other length, including an empty title, shows no text. Example: a
                    // three-character title becomes one newline, the title, then two newlines.
                    switch (this.mWallpapers[index].title.Length)
                    {
                        case 1:
                            title = "\n\n" + this.mWallpapers[index].title + "\n\n\n";
                            break;
                        case 2:
                            title = "\n\n" + this.mWallpapers[index].title + "\n\n";
                            break;
                        case 3:
                            title = "\n" + this.mWallpapers[index].title + "\n\n";
                            break;
                        case 4:
                            title = "\n" + this.mWallpapers[index].title + "\n\n";
                            break;
                        case 5:
                            title = this.mWallpapers[index].title + "\n";
                            break;
                        case 6:
                            title = this.mWallpapers[index].title;
                            break;
                        default:
                            title = "";
                            break;

                    }


                    // The top margin is 59 for an even length and 66 for an odd one; an empty
                    // title counts as even.
                    if (this.mWallpapers[index].title.Length%2 == 0)
                    {
                        lbl_title.Margin = new Thickness(81, 59, 0, 0);
                    }
                    else
                    {
                        lbl_title.Margin = new Thickness(81, 66, 0, 0);
                    }
                    lbl_title.Text = title;
                    update_show();
                    return;
                }
                switch_lock = false;
                Application.Current.MainWindow.IsHitTestVisible = true;
            };

            this.mWallpapers[index].TryGetPath("preview", cb);

        }

        /// <summary>
        /// Refreshes the use button, the favourite toggle and the in-use markers from the
        /// renderer's current id. Does nothing while curPreview indexes no loaded wallpaper, as
        /// with an empty list.
        /// </summary>
        public void update_show()
        {
            if (curPreview >= this.mWallpapers.Count)
            {
                return;
            }
            // This local string is the renderer's current id and shadows the int field of the same
            // name.
            string curRender = RenderMgr.Instance().getRender();
            // The use button is disabled when the previewed slot is already the one being
            // rendered.
            this.btn_use.IsEnabled = this.mWallpapers[curPreview].id != curRender;

            if (CollectMgr.Instance().IsCollected(this.mWallpapers[curPreview].id))
            {
                this.btn_collect.Visibility = Visibility.Hidden;
                this.btn_uncollect.Visibility = Visibility.Visible;
            }
            else
            {
                this.btn_uncollect.Visibility = Visibility.Hidden;
                this.btn_collect.Visibility = Visibility.Visible;
            }

            // The loop is bounded by both lists, so a longer item list never indexes past the six
            // markers. Every shown slot whose id matches the renderer gets a marker.
            for (int i = 0; i < this.mWallpapers.Count && i < this.mUsings.Count; ++i)
            {
                if (this.mWallpapers[i].id == curRender)
                {
                    mUsings[i].Visibility = Visibility.Visible;
                }
                else
                {
                    mUsings[i].Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Sends a slot's item to RenderMgr and records the slot in the curRender field. Indexes
        /// outside the shown range or the loaded list are ignored.
        /// </summary>
        public void render_preview(int index)
        {
            if (index < 0 || index >= RecommendMgr.SHOW_COUNT || index >= this.mWallpapers.Count)
            {
                return;
            }

            this.curRender = index;
            RenderMgr.Instance().Render(this.mWallpapers[curRender], false);
        }

        /// <summary>
        /// Renders the slot after the one the renderer is on. While auto-turn is on, it is the
        /// NEW_DAY receiver.
        /// </summary>
        public void render_next()
        {
            string curRender = RenderMgr.Instance().getRender();
            int target = -1;
            for (int i = 0; i < this.mWallpapers.Count && i < RecommendMgr.SHOW_COUNT; ++i)
            {
                
                if (this.mWallpapers[i].id == curRender)
                {
                    target = i;
                }
            }
            // Moves to the next shown slot, wrapping around, and from "not found" (-1) to slot 0.
            if (this.mWallpapers.Count == 0)
            {
                return;
            }
            // Example: with five loaded items and a SHOW_COUNT of at least five, slot 4 wraps to
            // slot 0.
            target = (target + 1) % System.Math.Min(RecommendMgr.SHOW_COUNT, this.mWallpapers.Count);
            render_preview(target);

        }

        /// <summary>
        /// Subscribes render_next to NEW_DAY at most once and keeps the receiver id for
        /// close_auto_turn. autoturn is stored as true only when a new subscription is made.
        /// </summary>
        public void open_auto_turn()
        {
            if (this.turn_event_id >= 0)
            {   
                return;
            }

            turn_event_id = EventMgr.Instance().register_event_recver("NEW_DAY", this.render_next, true);
            Config.Instance().SetBoolValue("autoturn", true);
        }

        /// <summary>
        /// Removes the NEW_DAY receiver if one is registered, and stores autoturn as false either
        /// way.
        /// </summary>
        public void close_auto_turn()
        {
            if (this.turn_event_id >= 0)
            {
                EventMgr.Instance().unregister_event_recver("NEW_DAY", this.turn_event_id);
                this.turn_event_id = -1;
            }
            Config.Instance().SetBoolValue("autoturn", false);
        }

        /// <summary>
        /// Registered for RENDER_CHANGE by Init_Preview_Info; it refreshes the use and collect
        /// buttons and the in-use markers.
        /// </summary>
        public void on_render_change()
        {
            update_show();
        }


        #region UI获得
        private void on_switch_preview(object sender, RoutedEventArgs e)
        {
            LogWriter.LogWrite("switch");
            Button btn = sender as Button;

            // The clicked button is matched to its slot by Name, and if no name matches, slot 0 is
            // used.
            int idx = 0;
            for (int i = 0; i < mPreviews.Count; ++i)
            {
                if (mPreviews[i].Name == btn.Name)
                {
                    idx = i;
                }
            }

            this.switch_preview(idx);
        }




        private void on_mouse_enter(object sender, RoutedEventArgs e)
        {
            this.gb_tips.Visibility = Visibility.Visible;
        }

        private void on_mouse_leave(object sender, RoutedEventArgs e)
        {
            this.gb_tips.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Checking the box subscribes at once. Unchecking asks for confirmation first.
        /// </summary>
        private void on_click_turn(object sender, RoutedEventArgs e)
        {
            if (this.cb_turn.IsChecked.Value)
            {
                LogWriter.LogWrite("IsChecked");
                open_auto_turn();
            }
            else
            {
                LogWriter.LogWrite("no IsChecked");
                ComMessageBox.MessageBoxCallback cb = (bool yes_or_no) =>
                {
                    if (yes_or_no)
                    {
                        close_auto_turn();
                        return;
                    }

                    // When the user declines, the checkbox goes back to checked. close_auto_turn
                    // is not called, so the subscription stays.
                    this.cb_turn.IsChecked = true;
                };

                ComMessageBox.Instance().Show("取消自动轮换", cb);
            }
        }

        /// <summary>
        /// Renders the previewed slot, starts the renderer and stores open_render as true.
        /// </summary>
        private void on_click_use(object sender, RoutedEventArgs e)
        {
            render_preview(curPreview);
            LogWriter.LogWrite("Open Render~");
            RenderMgr.Instance().StartRender();
            Config.Instance().SetBoolValue("open_render", true);
        }

        /// <summary>
        /// Adds the previewed item to the collection, and update_show then swaps the collect and
        /// uncollect buttons.
        /// </summary>
        private void on_click_collect(object sender, RoutedEventArgs e)
        {
            // Guards against a curPreview past the loaded count, as with an empty list.
            if (curPreview < this.mWallpapers.Count && curPreview >= 0)
            {
                CollectMgr.Instance().CollectItem(this.mWallpapers[curPreview]);
                update_show();
            }

        }

        /// <summary>
        /// Removes the previewed item from the collection by id, using the same index guard as
        /// on_click_collect.
        /// </summary>
        private void on_click_uncollect(object sender, RoutedEventArgs e)
        {
            if (curPreview < this.mWallpapers.Count && curPreview >= 0)
            {
                CollectMgr.Instance().RemoveItem(this.mWallpapers[curPreview].id);
                update_show();
            }
        }

        #endregion UI获得

        /// <summary>
        /// Loops the preview: when a player reaches the end, it is rewound to zero and played
        /// again.
        /// </summary>
        private void on_end_preview0(object sender, EventArgs e)
        {
            
            media_previewer0.Position = TimeSpan.Zero;
            media_previewer0.Play();
        }

        /// <summary>
        /// Same looping for the second player, so whichever player is visible keeps repeating its
        /// clip.
        /// </summary>
        private void on_end_preview1(object sender, EventArgs e)
        {
            
            media_previewer1.Position = TimeSpan.Zero;
            media_previewer1.Play();
        }
    }
}
