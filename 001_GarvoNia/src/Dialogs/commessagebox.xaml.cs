/*
 * Shows a reusable modal message box that rearranges one window's panels and buttons according to
 * the title it receives. The two-argument Show overload builds a yes/no layout and passes the
 * choice to a bool callback. The other overload builds an OK layout with an optional no-argument
 * callback. Each button handler runs its callback, closes the window and clears the static
 * instance, because a closed WPF window cannot be shown again and the next Instance() call must
 * build a new one.
 */
using System.Windows;
using System.Windows.Input;

namespace GarvoNia.Dialogs
{
	public partial class ComMessageBox : Window
	{
		public delegate void MessageBoxCallback(bool yes_or_no);

		public delegate void MessageBoxOKCallback();

		/// <summary>
		/// Every button handler clears this after Close, so a caller holding an older reference
		/// must call Instance() again.
		/// </summary>
		private static ComMessageBox _instance;

		private MessageBoxCallback _callback;

		private MessageBoxOKCallback _okCallback;

		public static ComMessageBox Instance()
		{
			if (_instance == null)
			{
				_instance = new ComMessageBox();
			}
			return _instance;
		}

		private ComMessageBox()
		{
			InitializeComponent();
			_callback = null;
		}

		/// <summary>
		/// Hides Window.ShowDialog, so this version runs only when called through a ComMessageBox
		/// reference. It blocks until a button closes the window, which means the Show overloads
		/// return only after that.
		/// </summary>
		public new bool? ShowDialog()
		{
			if (Application.Current.MainWindow.IsVisible)
			{
				Owner = Application.Current.MainWindow;
			}
			else
			{
				WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}
			return base.ShowDialog();
		}

		/// <summary>
		/// Only the titles "取消自动轮换" and "开机自启动" produce a dialog here; any other title leaves the
		/// window unshown and cb unused.
		/// </summary>
		public void Show(string title, MessageBoxCallback cb)
		{
			if (title == "取消自动轮换")
			{
				lbl_title.Content = title;
				lbl_info.Visibility = Visibility.Collapsed;
				gb_collect.Visibility = Visibility.Collapsed;
				btn_ok.Visibility = Visibility.Collapsed;
				btn_yes.Content = "是";
				btn_no.Content = "否";
				btn_yes.Visibility = Visibility.Visible;
				btn_no.Visibility = Visibility.Visible;
				gb_recommend.Visibility = Visibility.Visible;
				_callback = cb;
				ShowDialog();
			}
			else if (title == "开机自启动")
			{
				gb_collect.Visibility = Visibility.Collapsed;
				gb_recommend.Visibility = Visibility.Collapsed;
				btn_ok.Visibility = Visibility.Collapsed;
				// btn_yes always passes true whatever its label, so in this branch true means the
				// "暂时不用" button and false means "为我开启".
				btn_yes.Content = "暂时不用";
				btn_no.Content = "为我开启";
				btn_yes.Visibility = Visibility.Visible;
				btn_no.Visibility = Visibility.Visible;
				lbl_title.Content = title;
				lbl_info.Text = "梦幻动态桌面将在每次开机的时候自动为您启动，美好的一天，从赏心悦目的桌面开始~";
				lbl_info.TextAlignment = TextAlignment.Left;
				lbl_info.Visibility = Visibility.Visible;
				_callback = cb;
				ShowDialog();
			}
		}

		/// <summary>
		/// The title "取消自动轮换" shows nothing here because it belongs to the yes/no overload; every
		/// title other than "收藏数量限制" gets the generic info layout.
		/// </summary>
		public void Show(string title, string info = "", MessageBoxOKCallback cb = null)
		{
			if (title == "收藏数量限制")
			{
				lbl_title.Content = title;
				lbl_info.Visibility = Visibility.Collapsed;
				gb_collect.Visibility = Visibility.Visible;
				btn_ok.Visibility = Visibility.Visible;
				btn_yes.Visibility = Visibility.Collapsed;
				btn_no.Visibility = Visibility.Collapsed;
				gb_recommend.Visibility = Visibility.Collapsed;
				_okCallback = cb;
				ShowDialog();
			}
			else if (title != "取消自动轮换")
			{
				gb_collect.Visibility = Visibility.Collapsed;
				gb_recommend.Visibility = Visibility.Collapsed;
				btn_yes.Visibility = Visibility.Collapsed;
				btn_no.Visibility = Visibility.Collapsed;
				btn_ok.Visibility = Visibility.Visible;
				lbl_title.Content = title;
				lbl_info.Text = info;
				// Longer messages are left-aligned: a 30-character info gets Left, while a
				// 10-character one gets Center.
				if (info.Length > 22)
				{
					lbl_info.TextAlignment = TextAlignment.Left;
				}
				else
				{
					lbl_info.TextAlignment = TextAlignment.Center;
				}
				lbl_info.Visibility = Visibility.Visible;
				_okCallback = cb;
				ShowDialog();
			}
		}

		private void on_click_ok(object sender, RoutedEventArgs e)
		{
			gb_collect.Visibility = Visibility.Collapsed;
			lbl_info.Visibility = Visibility.Collapsed;
			lbl_title.Content = "";
			// The callback runs before Close, while the modal window is still open.
			if (_okCallback != null)
			{
				_okCallback();
			}
			_okCallback = null;
			Close();
			_instance = null;
		}

		private void on_click_yes(object sender, RoutedEventArgs e)
		{
			_callback(true);
			_callback = null;
			Close();
			_instance = null;
		}

		private void on_click_no(object sender, RoutedEventArgs e)
		{
			_callback(false);
			_callback = null;
			Close();
			_instance = null;
		}

		private void DragMoveWindow(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}
	}
}
