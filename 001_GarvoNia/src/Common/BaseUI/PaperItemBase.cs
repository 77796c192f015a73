using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using GarvoNia.Components;

namespace GarvoNia.Common.BaseUI
{
    /// <summary>
    /// Shared base UserControl for item controls. It adds no members of its own.
    /// </summary>
    public class PaperItemBase : UserControl
    {
        public PaperItemBase()
        {
        }
    }
}
