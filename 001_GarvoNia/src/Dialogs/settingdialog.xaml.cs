/*
 * Provides a settings window with checkboxes for rendering, optimization and start-at-login. Each
 * ShowDialog call first runs Init, which loads the rendering and optimization states from Config.
 * Init then writes or removes this program's value under the current user's Run registry key to
 * match the "startup" setting, and reads that key back into the auto-start checkbox. The checkbox
 * handlers apply each change at once and save it to Config, and registry failures are reported
 * through ComMessageBox. Closing clears the singleton so that the next Instance() call builds a
 * new window.
 */
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using GarvoNia.Common;

namespace GarvoNia.Dialogs
{
	public partial class SettingDialog : Window
	{
		private static SettingDialog _instance;

		/// <summary>
		/// Name of the value under the current user's Run key that holds the executable's full
		/// path.
		/// </summary>
		private string REGISTER_KEY = "mh_WallPaperSartup";

		public static SettingDialog Instance()
		{
			if (_instance == null)
			{
				_instance = new SettingDialog();
			}
			return _instance;
		}

		private SettingDialog()
		{
			InitializeComponent();
		}

		public void Init()
		{
			cb_open.IsChecked = Config.Instance().GetBoolValue("open_render");
			cb_optm.IsChecked = Config.Instance().GetBoolValue("optimize");
			anim_loading.Visibility = Visibility.Collapsed;
			// The registry is synced to Config before the checkbox is read from it, so the
			// checkbox reflects what was just written.
			RegisterStartUp();
			Start_Up_State_check();
		}

		private void Start_Up_State_check()
		{
			string fileName = Process.GetCurrentProcess().MainModule.FileName;
			if (!File.Exists(fileName))
			{
				return;
			}
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", writable: false);
			if (registryKey != null)
			{
				object value = registryKey.GetValue(REGISTER_KEY);
				// A value holding a different path leaves the checkbox unchanged, and so does a
				// missing Run key.
				if (value == null)
				{
					cb_autoopen.IsChecked = false;
				}
				else if (value.ToString() == fileName)
				{
					cb_autoopen.IsChecked = true;
				}
				registryKey.Close();
			}
		}

		public new bool? ShowDialog()
		{
			if (Application.Current.MainWindow.IsVisible)
			{
				Owner = Application.Current.MainWindow;
			}
			Init();
			return base.ShowDialog();
		}

		private void RegisterStartUp()
		{
			try
			{
				string fileName = Process.GetCurrentProcess().MainModule.FileName;
				if (!File.Exists(fileName))
				{
					return;
				}
				RegistryKey currentUser = Registry.CurrentUser;
				RegistryKey registryKey = currentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", writable: true);
				if (registryKey == null)
				{
					registryKey = currentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run");
				}
				object value = registryKey.GetValue(REGISTER_KEY);
				// Config decides: true writes the current path, replacing any older one, and false
				// deletes an existing value.
				if (Config.Instance().GetBoolValue("startup"))
				{
					registryKey.SetValue(REGISTER_KEY, fileName);
				}
				else if (value != null)
				{
					registryKey.DeleteValue(REGISTER_KEY, throwOnMissingValue: false);
				}
				registryKey.Close();
				currentUser.Close();
			}
			catch (SecurityException)
			{
				ComMessageBox.Instance().Show("提醒", "权限不足,请确认有系统管理员权限!");
			}
			catch
			{
				ComMessageBox.Instance().Show("提醒", "开启启动服务注册异常");
			}
		}

		private void change_autoopen(object sender, RoutedEventArgs e)
		{
			try
			{
				string fileName = Process.GetCurrentProcess().MainModule.FileName;
				if (!File.Exists(fileName))
				{
					return;
				}
				RegistryKey currentUser = Registry.CurrentUser;
				RegistryKey registryKey = currentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", writable: true);
				if (registryKey == null)
				{
					registryKey = currentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run");
				}
				if (cb_autoopen.IsChecked == true)
				{
					registryKey.SetValue(REGISTER_KEY, fileName);
				}
				else
				{
					registryKey.DeleteValue(REGISTER_KEY, throwOnMissingValue: false);
				}
				// Config is written only after the registry change succeeds; both catch blocks
				// force it and the checkbox to false instead.
				Config.Instance().SetBoolValue("startup", cb_autoopen.IsChecked == true);
				registryKey.Close();
				currentUser.Close();
			}
			catch (SecurityException)
			{
				ComMessageBox.Instance().Show("提醒", "权限不足,请确认有系统管理员权限!");
				Config.Instance().SetBoolValue("startup", false);
				cb_autoopen.IsChecked = false;
			}
			catch
			{
				ComMessageBox.Instance().Show("提醒", "开启启动服务注册异常");
				Config.Instance().SetBoolValue("startup", false);
				cb_autoopen.IsChecked = false;
			}
		}

		private void change_optm(object sender, RoutedEventArgs e)
		{
			// Turning optimization on also re-enables the optimization notice and resets its state
			// in PerformanceCounterInstance; turning it off leaves optimize_notify as it is.
			if (cb_optm.IsChecked == true)
			{
				LogWriter.LogWrite("Optimize_check_Checked~");
				PerformanceCounterInstance.Instance().SetOptimizeOption(optimizeState: true);
				Config.Instance().SetBoolValue("optimize_notify", true);
				PerformanceCounterInstance.Instance().ResetOptimizeNotify();
				Config.Instance().SetBoolValue("optimize", true);
				LogWriter.LogWrite("Optimize_check_Checked finished~");
			}
			else
			{
				LogWriter.LogWrite("Optimize_check_Unchecked~");
				PerformanceCounterInstance.Instance().SetOptimizeOption(optimizeState: false);
				Config.Instance().SetBoolValue("optimize", false);
				LogWriter.LogWrite("Optimize_check_Unchecked finished~");
			}
		}

		private void rotate_loading()
		{
			// CloneCurrentValue returns a modifiable copy even when the current group is frozen.
			// The first child's angle grows by 4.5 degrees per call, so 80 calls make a full turn,
			// and the clone is assigned back whether it changed or not.
			TransformGroup transformGroup = (anim_loading.RenderTransform as TransformGroup)?.CloneCurrentValue();
			if (transformGroup != null && transformGroup.Children[0] is RotateTransform rotateTransform)
			{
				anim_loading.RenderTransformOrigin = new Point(0.5, 0.5);
				rotateTransform.Angle += 4.5;
			}
			anim_loading.RenderTransform = transformGroup;
		}

		private void change_open(object sender, RoutedEventArgs e)
		{
			// The checkbox stays disabled until a delayed callback re-enables it, so the user
			// cannot toggle again while rendering starts or stops.
			cb_open.IsEnabled = false;
			if (cb_open.IsChecked == true)
			{
				// Two registrations: rendering starts and Config is saved after the 100 delay,
				// while the checkbox returns and the spinner hides after the longer 5000 delay.
				TimerMgr.Instance().regist_timer(delegate
				{
					cb_open.IsEnabled = true;
					anim_loading.Visibility = Visibility.Collapsed;
				}, 5000.0, 1);
				anim_loading.Visibility = Visibility.Visible;
				TimerMgr.Instance().regist_timer(delegate
				{
					LogWriter.LogWrite("Open Render~");
					RenderMgr.Instance().StartRender();
					Config.Instance().SetBoolValue("open_render", true);
				}, 100.0, 1);
			}
			else
			{
				// Stopping runs at once; only re-enabling the checkbox waits, for 500.
				TimerMgr.Instance().regist_timer(delegate
				{
					cb_open.IsEnabled = true;
					anim_loading.Visibility = Visibility.Collapsed;
				}, 500.0, 1);
				LogWriter.LogWrite("Close Render~");
				RenderMgr.Instance().StopRender();
				Config.Instance().SetBoolValue("open_render", false);
			}
		}

		private void DragMoveWindow(object sender, RoutedEventArgs e)
		{
			DragMove();
		}

		private void on_click_close(object sender, RoutedEventArgs e)
		{
			// Clearing the instance after Close makes Instance() create a new window, because a
			// closed window cannot be reopened.
			Close();
			_instance = null;
		}
	}
}
