/*
 * Shows a bottom-right notice that slides up from just below the work area while fading in, counts
 * down from 20 seconds, then fades out and hides. showAnimation starts the one-second timer and
 * the slide-in storyboard. hideAnimation runs from the button, from the last tick or from outside
 * code; it stops the timer, restores the count and starts the fade-out, whose Completed handler
 * hides the window.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using GarvoNia.Common;

namespace GarvoNia.Dialogs
{
	public partial class RightBottomTipsDialog : Window
	{
		private static RightBottomTipsDialog _instance;

		private Storyboard sb_close = new Storyboard();

		private DoubleAnimation close = new DoubleAnimation();

		private Storyboard sb_loaded = new Storyboard();

		private DoubleAnimation load = new DoubleAnimation();

		private DoubleAnimation loadOp = new DoubleAnimation();

		private DispatcherTimer m_timer = new DispatcherTimer();

		/// <summary>
		/// Seconds left. TickHandler decrements before displaying, so the label first reads 19, and
		/// only hideAnimation restores 20.
		/// </summary>
		private int m_count = 20;

		public static RightBottomTipsDialog Instance()
		{
			if (_instance == null)
			{
				_instance = new RightBottomTipsDialog();
			}
			return _instance;
		}

		public void showAnimation()
		{
			Opacity = 1.0;
			Show();
			m_timer.IsEnabled = true;
			sb_loaded.Begin();
		}

		public void hideAnimation()
		{
			m_timer.IsEnabled = false;
			m_count = 20;
			sb_close.Begin();
		}

		private RightBottomTipsDialog()
		{
			InitializeComponent();
			initedCloseStory();
			initedLoadStory();
			initTimeTick();
			// The window is built hidden; its storyboards and position are set up once here and
			// reused by every showing.
			Hide();
		}

		private void initedLoadStory()
		{
			Owner = null;
			// The position is computed once from the work area and from the Width and Height that
			// InitializeComponent has already set. Example: with a work area ending at 1040 and a
			// Height of 200, Top slides from 1040 to 840.
			Left = SystemParameters.WorkArea.Right - Width;
			Top = SystemParameters.WorkArea.Bottom;
			load.From = SystemParameters.WorkArea.Bottom;
			load.To = SystemParameters.WorkArea.Bottom - Height;
			load.Duration = new Duration(TimeSpan.FromSeconds(1.5));
			load.FillBehavior = FillBehavior.HoldEnd;
			load.AutoReverse = false;
			sb_loaded.Children.Add(load);
			Storyboard.SetTarget(load, this);
			Storyboard.SetTargetProperty(load, new PropertyPath("Top"));
			loadOp.From = 0.0;
			loadOp.To = 1.0;
			loadOp.Duration = new Duration(TimeSpan.FromSeconds(1.5));
			loadOp.FillBehavior = FillBehavior.HoldEnd;
			loadOp.AutoReverse = false;
			sb_loaded.Children.Add(loadOp);
			Storyboard.SetTarget(loadOp, this);
			Storyboard.SetTargetProperty(loadOp, new PropertyPath("Opacity"));
		}

		private void initedCloseStory()
		{
			close.From = 1.0;
			close.To = 0.0;
			close.Duration = new Duration(TimeSpan.FromSeconds(1.0));
			close.FillBehavior = FillBehavior.HoldEnd;
			close.AutoReverse = false;
			sb_close.Children.Add(close);
			// Attached once. The timer runs only while the notice is shown, so a fade that ends
			// after the notice was shown again does not hide it.
			sb_close.Completed += delegate
			{
				if (!m_timer.IsEnabled)
				{
					Hide();
				}
			};
			Storyboard.SetTarget(close, this);
			Storyboard.SetTargetProperty(close, new PropertyPath("Opacity"));
		}

		private void initTimeTick()
		{
			m_timer.Interval = TimeSpan.FromMilliseconds(1000.0);
			m_timer.Tick += TickHandler;
			m_timer.IsEnabled = false;
		}

		private void TickHandler(object sender, EventArgs e)
		{
			// After 20 ticks, about 20 seconds, the count reaches 0 and the fade-out starts.
			m_count--;
			time_tick_label.Content = string.Format("{0}s 自动关闭", m_count);
			if (m_count == 0)
			{
				hideAnimation();
			}
		}

		private void Not_notify_btn_Click(object sender, RoutedEventArgs e)
		{
			hideAnimation();
			// Stores the opt-out; change_optm in the settings dialog sets optimize_notify back to
			// true when optimization is turned on again.
			Config.Instance().SetBoolValue("optimize_notify", false);
		}
	}
}
