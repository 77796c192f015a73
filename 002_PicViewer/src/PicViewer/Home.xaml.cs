/*
 * Shows one image from a URL given on the command line, with zooming by mouse wheel, by a knob
 * dragged or clicked along a track, or by two buttons, and panning by dragging. A third button can
 * message another window and then close the app. When the bitmap finishes downloading, the zoom
 * range min_scale..max_scale and the starting zoom are set. Every zoom change writes the same
 * ScaleTransform, then calls adjustTranslate to keep the image against the grid edges and
 * refresh_percentage to update the label. The knob offset and the zoom are kept in step by a
 * linear mapping.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;

namespace PicViewer
{
    /// <summary>
    /// Interaction logic for Home.xaml
    /// </summary>
    public partial class Home : Page
    {
        /// <summary>
        /// Single bitmap initialized once in showImage; refresh_percentage and scaleToMax read its
        /// pixel size.
        /// </summary>
        BitmapImage bitmap;
        /// <summary>
        /// Pointer position minus the current offset, taken when a drag starts. The image drag and
        /// the knob drag both use it, and each acts only while its own element holds mouse capture.
        /// </summary>
        Point move_start;
        Point last_pos;
        /// <summary>
        /// Zoom bounds set when the download completes, and 0 until then. The knob's left end maps
        /// to min_scale and its right end (track width minus 10) to max_scale.
        /// </summary>
        double min_scale;
        double max_scale;
        /// <summary>
        /// Stays 0 unless exactly two arguments are passed, and backToGame does nothing while it is
        /// 0.
        /// </summary>
        int mm_id;//魔界窗口句柄

        /// <summary>
        /// 查找窗体
        /// </summary>
        /// <param name="lp1">父窗体类名</param>
        /// <param name="lp2">父窗体标题</param>
        /// <returns>返回窗体句柄</returns>
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        static extern IntPtr FindWindow(string lp1, string lp2);

        /// <summary>
        /// 进程间消息发送
        /// </summary>
        /// <param name="hWnd">目标窗体句柄</param>
        /// <param name="Msg">消息</param>
        /// <param name="wParam">一个自定义的特殊消息标记</param>
        /// <param name="lParam">一个自定义的消息内容，通常是字符串。</param>
        /// <returns>返回目标应用程序返回的值</returns>
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(
            IntPtr hWnd, // 目标窗体的句柄
            int Msg,     // 消息
            IntPtr wParam,   // 特殊消息标记
            IntPtr lParam    // 自定义的消息内容
        );
        /// <summary>
        /// 获取某窗体下的特定子窗体
        /// </summary>
        /// <param name="hwndParent">父窗体句柄</param>
        /// <param name="hwndChildAfter">子窗体句柄</param>
        /// <param name="lpszClass">子窗体类名</param>
        /// <param name="lpszWindow">子窗体标题</param>
        /// <returns>如果函数成功，返回值为窗口句柄</returns>
        [DllImport("user32.dll", EntryPoint = "FindWindowEx")]
        static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        
        /// <summary>
        /// Fallback used when no arguments are given and when the given string is not a valid
        /// absolute URI.
        /// </summary>
        string default_url = "http://pictures.example:8204/file/sample-image";
        public Home()
        {
            InitializeComponent();
            bitmap = new BitmapImage();
            // GetCommandLineArgs puts the program path at index 0, so a length of 3 means two user
            // arguments: the image URL and a handle as a decimal integer. A non-numeric handle
            // makes int.Parse throw here.
            string[] args=System.Environment.GetCommandLineArgs();
            string url=default_url;
            if (args.Length == 3)
            {
                url = args[1];
                mm_id = int.Parse(args[2]);
            }
            showImage(url);
            // The toolbox starts hidden; show_Toolbox and hide_Toolbox toggle the same five
            // elements together.
            btn.Visibility= System.Windows.Visibility.Hidden;
            background.Visibility= System.Windows.Visibility.Hidden;
            btnMax.Visibility=System.Windows.Visibility.Hidden;
            btnMin.Visibility = System.Windows.Visibility.Hidden;
            btnBack.Visibility = System.Windows.Visibility.Hidden;
        }
        public void hide_Toolbox(Object sender,MouseEventArgs e)
        {
            btn.Visibility = System.Windows.Visibility.Hidden;
            background.Visibility = System.Windows.Visibility.Hidden;
            btnMax.Visibility = System.Windows.Visibility.Hidden;
            btnMin.Visibility = System.Windows.Visibility.Hidden;
            btnBack.Visibility = System.Windows.Visibility.Hidden;
        }
        public void show_Toolbox(Object sender,MouseEventArgs e)
        {
            btn.Visibility = System.Windows.Visibility.Visible;
            background.Visibility = System.Windows.Visibility.Visible;
            btnMax.Visibility = System.Windows.Visibility.Visible;
            btnMin.Visibility = System.Windows.Visibility.Visible;
            btnBack.Visibility = System.Windows.Visibility.Visible;
        }

        public void showImage(String url)
        {
            // UriSource must be set between BeginInit and EndInit. A relative or malformed string
            // throws inside the try, and the default URL is loaded instead.
            bitmap.BeginInit();
            try
            {
                bitmap.UriSource = new Uri(url, UriKind.Absolute);
            }catch(Exception){
                bitmap.UriSource = new Uri(default_url, UriKind.Absolute);
            }
            bitmap.EndInit();
            // Sizes are read only after the download, when PixelHeight and PixelWidth are known.
            // Each call to showImage adds another handler.
            bitmap.DownloadCompleted += (o, e) =>
            {
                // Example: a grid 630 high gives min_scale 630/600 = 1.05. A 3000-pixel-tall
                // bitmap laid out 600 high gives max_scale 5, and if it is 2000 pixels wide in a
                // 1000-wide grid, max_scale drops to 2.5.
                min_scale =myGrid.ActualHeight /(myGrid.ActualHeight-30);
                max_scale = bitmap.PixelHeight / image.ActualHeight;
                if (bitmap.PixelWidth > myGrid.ActualWidth)
                {
                    max_scale = max_scale * myGrid.ActualWidth / bitmap.PixelWidth;
                }
                // The swap keeps min_scale at or below max_scale, so the clamps and the knob
                // mapping stay ordered.
                if(min_scale>max_scale)
                {
                    double t = min_scale;
                    min_scale = max_scale;
                    max_scale = t;
                }
                // A bitmap taller than the grid minus 30, whose width is under 0.667 of its
                // height, starts at max_scale with a large downward offset, which adjustTranslate
                // then clamps against the grid edges. Other images start at min_scale.
                if (bitmap.PixelHeight > myGrid.ActualHeight-30 && bitmap.PixelWidth*1.0/bitmap.PixelHeight<0.667)
                {
                    scale.ScaleX = max_scale;
                    scale.ScaleY = max_scale;
                    translate.Y = bitmap.PixelHeight / 2;
                }
                else
                {
                    scale.ScaleX = min_scale;
                    scale.ScaleY = min_scale;
                }
                adjustTranslate();
                refresh_percentage();
                double value = scale.ScaleX;
                // Zoom-to-knob mapping: with min 1, max 5, a 210-wide track and zoom 3, the knob
                // sits at (3-1)*200/4 = 100.
                btnOffset.X = (value - min_scale) * (background.ActualWidth - 10) / (max_scale - min_scale);
                btnOffset.X = Math.Max(0, btnOffset.X);
                btnOffset.X = Math.Min(btnOffset.X, background.ActualWidth - 10);
            };
            image.Source = bitmap;

        }
        private void refresh_percentage()
        {
            // Displayed height as a percentage of the bitmap's pixel height, rounded down: a
            // layout height of 600 at zoom 5 for a 3000-pixel bitmap gives 100%.
            int percentage = (int)Math.Floor(image.ActualHeight * scale.ScaleY * 100 / bitmap.PixelHeight);
            progress.Content = string.Format("{0}%",percentage);
        }
        public void image_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel event changes the zoom by a fixed 0.5, whatever the size of Delta.
            double delta = e.Delta>0? 0.5 : -0.5;
            // Zooming out is skipped only when the zoom is exactly 1. Otherwise the clamps below
            // hold it within range, e.g. 1.05 - 0.5 = 0.55 is raised back to 1.05.
            if (scale.ScaleX == 1 && delta < 0)
            {
                return;
            }
            scale.ScaleX += delta;
            scale.ScaleY += delta;
            scale.ScaleX = Math.Max(scale.ScaleX, min_scale);
            scale.ScaleY = Math.Max(scale.ScaleY, min_scale);
            scale.ScaleX = Math.Min(scale.ScaleX, max_scale);
            scale.ScaleY = Math.Min(scale.ScaleY, max_scale);
            adjustTranslate();
            refresh_percentage();
            double value = scale.ScaleX;
            btnOffset.X = (value - min_scale) * (background.ActualWidth - 10) / (max_scale - min_scale);
            btnOffset.X = Math.Max(0, btnOffset.X);
            btnOffset.X = Math.Min(btnOffset.X, background.ActualWidth - 10);
        }
        /// <summary>
        /// Compares the screen positions of the image's and the grid's top-left corners. On each
        /// axis, when the scaled size rounded to the nearest pixel is at least the grid size, the
        /// offset is shifted so no gap shows at either edge. Otherwise the offset on that axis is
        /// reset to 0.
        /// </summary>
        private void adjustTranslate()
        {
            Point pImage = image.PointToScreen(new Point(0, 0));
            Point pMyGrid = myGrid.PointToScreen(new Point(0, 0));
            if (Math.Floor(image.ActualHeight *scale.ScaleY + 0.5) >= myGrid.ActualHeight)
            {
                // A positive difference is a gap before the image's leading edge, so the image is
                // pulled back by that amount.
                if (pImage.Y - pMyGrid.Y > 0)
                {
                    translate.Y -= (pImage.Y - pMyGrid.Y);
                }
                // A gap after the trailing edge is closed by moving the image forward by exactly
                // the gap.
                if (pImage.Y + image.ActualHeight*scale.ScaleY < pMyGrid.Y + myGrid.ActualHeight)
                {
                    translate.Y += pMyGrid.Y + myGrid.ActualHeight - (pImage.Y + image.ActualHeight * scale.ScaleY);
                }
            }
            else
            {
                translate.Y = 0;
            }
            if (Math.Floor(image.ActualWidth*scale.ScaleX + 0.5) >= myGrid.ActualWidth)
            {
                if (pImage.X - pMyGrid.X > 0)
                {
                    translate.X -= (pImage.X - pMyGrid.X);
                }
                if (pImage.X + image.ActualWidth*scale.ScaleX < pMyGrid.X + myGrid.ActualWidth)
                {
                    translate.X += pMyGrid.X + myGrid.ActualWidth - (pImage.X + image.ActualWidth * scale.ScaleX);
                }
                
            }
            else
            {
                translate.X = 0;
            }


        }

        private void image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            image.CaptureMouse();
            // Storing pointer minus offset makes MouseMove set translate to the old offset plus
            // the pointer's travel, so the image does not jump when a drag starts.
            move_start = e.GetPosition(myGrid);
            move_start.X -= translate.X;
            move_start.Y -= translate.Y;
            last_pos.X = (e.GetPosition(myGrid).X - move_start.X);
            last_pos.Y = (e.GetPosition(myGrid).Y - move_start.Y);
        }

        private void image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            image.ReleaseMouseCapture();
        }

        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            // adjustTranslate undoes any part of the move that would expose a gap.
            if (image.IsMouseCaptured)
            {
                translate.X = (e.GetPosition(myGrid).X - move_start.X);
                translate.Y = (e.GetPosition(myGrid).Y - move_start.Y);

                adjustTranslate();
            }
        }


        /// <summary>
        /// The offset is re-clamped and the label recomputed, while min_scale and max_scale keep
        /// their values from the download.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            adjustTranslate();
            refresh_percentage();
        }

        private void btn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            btn.CaptureMouse();
            // Subtracting the knob's current offset lets the knob follow the pointer from where it
            // was grabbed.
            move_start = e.GetPosition(myGrid);
            move_start.X -= btnOffset.X;


        }

        private void btn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            btn.ReleaseMouseCapture();
        }

        private void btn_MouseMove(object sender, MouseEventArgs e)
        {
            if (btn.IsMouseCaptured)
            {
                btnOffset.X = (e.GetPosition(myGrid).X - move_start.X);
                btnOffset.X = Math.Max(0, btnOffset.X);
                btnOffset.X = Math.Min(btnOffset.X, background.ActualWidth - 10);
                // Knob-to-zoom mapping: with min 1, max 5 and a 210-wide track, offset 50 gives 1
                // + 4*50/200 = 2.
                double value = min_scale + (max_scale - min_scale) * btnOffset.X / (background.ActualWidth - 10);
                scale.ScaleX = value;
                scale.ScaleY = value;
                adjustTranslate();
                refresh_percentage();

            }
        }

        private void background_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A click on the track puts the knob offset 5 left of the click point, clamped to the
            // track, and then applies the matching zoom.
            btnOffset.X = e.GetPosition(background).X-5;
            btnOffset.X = Math.Max(0, btnOffset.X);
            btnOffset.X = Math.Min(btnOffset.X, background.ActualWidth - 10);
            double value = min_scale + (max_scale - min_scale) * btnOffset.X / (background.ActualWidth - 10);
            scale.ScaleX = value;
            scale.ScaleY = value;
            adjustTranslate();
            refresh_percentage();
        }

        private void scaleToMax(object sender, MouseButtonEventArgs e)
        {
            scale.ScaleX = max_scale;
            scale.ScaleY = max_scale;
            if (bitmap.PixelHeight > myGrid.ActualHeight-30 && bitmap.PixelWidth * 1.0 / bitmap.PixelHeight < 0.667)
            {
                scale.ScaleX = max_scale;
                scale.ScaleY = max_scale;
                translate.Y = bitmap.PixelHeight / 2;
            }
            adjustTranslate();
            refresh_percentage();
            // The expression reduces to the track width minus 10, the right end of the knob's
            // range.
            btnOffset.X = (max_scale - min_scale) * (background.ActualWidth - 10) / (max_scale - min_scale);
            btnOffset.X = Math.Max(0, btnOffset.X);
            btnOffset.X = Math.Min(btnOffset.X, background.ActualWidth - 10);

        }

        private void scaleToMin(object sender, MouseButtonEventArgs e)
        {
            scale.ScaleX = min_scale;
            scale.ScaleY = min_scale;
            adjustTranslate();
            refresh_percentage();
            // The expression reduces to 0, the left end of the knob's range.
            btnOffset.X = (min_scale - min_scale) * (background.ActualWidth - 10) / (max_scale - min_scale);
            btnOffset.X = Math.Max(0, btnOffset.X);
            btnOffset.X = Math.Min(btnOffset.X, background.ActualWidth - 10);

        }

        private void backToGame(object sender, MouseButtonEventArgs e)
        {
            IntPtr Ptr = new IntPtr(mm_id);
            if (!Ptr.Equals(IntPtr.Zero))//如果不为空
            {
                // SendMessage returns only after the target window has handled message 0x465,
                // which carries the same handle as lParam, and then the main window is closed.
                SendMessage(Ptr, 0x465, IntPtr.Zero, new IntPtr(mm_id));//向魔界发消息
                Application.Current.MainWindow.Close();
            }
        }
    }
}
