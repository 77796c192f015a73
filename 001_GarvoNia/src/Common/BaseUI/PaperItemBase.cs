/*
 * An empty WPF UserControl subclass that declares nothing beyond its constructor.
 */
using System.Windows.Controls;

namespace GarvoNia.Common.BaseUI
{
    public class PaperItemBase : UserControl
    {
        public PaperItemBase()
        {
        }
    }
}
