/*
 * A plain window whose content and behavior come entirely from its XAML.
 */
using System.Windows;


namespace GarvoNia.Dialogs
{
    /// <summary>
    /// UpdateDialog.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateDialog : Window
    {
        public UpdateDialog()
        {
            InitializeComponent();
        }
    }
}
