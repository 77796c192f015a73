/*
 * Shows one of three embedded RTF documents (an agreement, a privacy policy, a child-protection
 * policy) in a single rich-text window. Each Show method loads its resource through a TextRange
 * that spans the whole document, which replaces the content shown before. It then scrolls to the
 * top, shows the window and activates it. Closing only hides the window, so the singleton and its
 * loaded content remain for the next call.
 */
using GarvoNia.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace GarvoNia.Dialogs
{
	public partial class PolicyDialog : Window
	{
		/// <summary>
		/// Never cleared, because this window is only hidden and never closed.
		/// </summary>
		private static PolicyDialog _instance;

		private TextRange m_textRange;

		public static PolicyDialog Instance()
		{
			if (_instance == null)
			{
				_instance = new PolicyDialog();
			}
			return _instance;
		}

		public PolicyDialog()
		{
			InitializeComponent();
			initDocument();
		}

		private void initDocument()
		{
			// Covers the whole document, so each Load through it replaces all existing content.
			m_textRange = new TextRange(policy_richtextbox.Document.ContentStart, policy_richtextbox.Document.ContentEnd);
		}

		private void DragMoveWindow(object sender, MouseButtonEventArgs e)
		{
			// DragMove throws unless the left mouse button is down, hence the check.
			if (Mouse.LeftButton == MouseButtonState.Pressed)
			{
				DragMove();
			}
		}

		private void Window_KeyUp(object sender, KeyEventArgs e)
		{
			// Hides when the released key is Escape.
			if (e.Key == Key.Escape)
			{
				Hide();
			}
		}

		private void Min_close_Click(object sender, RoutedEventArgs e)
		{
			Hide();
		}

		public void ShowProtocol()
		{
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			// A failed load is only logged; the window is shown regardless.
			try
			{
				using (Stream stream = executingAssembly.GetManifestResourceStream("tx3WallPaper.Res.zenvalor_game_agreement.txt"))
				{
					m_textRange.Load(stream, DataFormats.Rtf);
					policy_richtextbox.ScrollToHome();
				}
			}
			catch (Exception ex)
			{
				LogWriter.LogWrite(string.Format("load rtf file failed: zenvalor_game_agreement error code:{0}", ex));
			}
			Show();
			Activate();
		}

		public void ShowPrivacy()
		{
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			try
			{
				using (Stream stream = executingAssembly.GetManifestResourceStream("tx3WallPaper.Res.privacyPolicy.rtf"))
				{
					m_textRange.Load(stream, DataFormats.Rtf);
					policy_richtextbox.ScrollToHome();
				}
			}
			catch (Exception ex)
			{
				LogWriter.LogWrite(string.Format("load rtf file failed: privacyPolicy error code:{0}", ex));
			}
			Show();
			Activate();
		}

		public void ShowChildrenProtect()
		{
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			try
			{
				using (Stream stream = executingAssembly.GetManifestResourceStream("tx3WallPaper.Res.childrenProtectPolicy.rtf"))
				{
					m_textRange.Load(stream, DataFormats.Rtf);
					policy_richtextbox.ScrollToHome();
				}
			}
			catch (Exception ex)
			{
				LogWriter.LogWrite(string.Format("load rtf file failed: childrenProtectPolicy error code:{0}", ex));
			}
			Show();
			Activate();
		}

		private void Hyperlink_MouseEnter(object sender, MouseEventArgs e)
		{
			Hyperlink hyperlink = (Hyperlink)sender;
			// ForceCursor makes this hand cursor take precedence over cursors set by child
			// elements.
			hyperlink.ForceCursor = true;
			hyperlink.Cursor = Cursors.Hand;
		}

		private void Hyperlink_Click(object sender, MouseButtonEventArgs e)
		{
			Process.Start(((Hyperlink)sender).NavigateUri.ToString());
		}
	}
}
