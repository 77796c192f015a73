/*
 * A feedback window kept as one lazily created shared instance that is hidden rather than closed,
 * so reopening reuses it. Sending needs at least ten characters; it then hides the window, submits
 * the text through WallPaperLog and clears the box. Closing also clears the box.
 */
namespace GarvoNia.Dialogs
{
    using GarvoNia.Common;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// SuggestionDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SuggestionDialog : Window
    {
        private static SuggestionDialog _instance = null;

        public static SuggestionDialog Instance()
        {
            if (_instance == null)
            {
                _instance = new SuggestionDialog();
            }
            return _instance;
        }

        public SuggestionDialog()
        {
            InitializeComponent();
        }

        private void DragMoveWindow(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Min_close_Click(object sender, RoutedEventArgs e)
        {
            // Hiding keeps the shared window alive, so Instance can return it again.
            Hide();
            suggest_textbox.Text = "";
        }

        public void ShowMainWindow()
        {
            Show();
            suggest_textbox.Focus();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The send button is enabled only for non-empty text; the ten-character minimum is
            // checked only on click.
            suggestion_btn.IsEnabled = !suggest_textbox.Text.Equals("");
        }

        private void Suggestion_btn_Click(object sender, RoutedEventArgs e)
        {
            if (suggest_textbox.Text.Length < 10)
            {
                ComMessageBox.Instance().Show("提醒","文字过短，请详细输入遇到问题~", null);
                return;
            }

            Hide();
            WallPaperLog.SuggestionCommit(suggest_textbox.Text);
            suggest_textbox.Text = "";
        }
    }
}
