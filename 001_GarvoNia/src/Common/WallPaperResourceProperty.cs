using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows;

namespace GarvoNia.Common
{
    /// <summary>
    /// Pairs a resource type with its path; data only.
    /// </summary>
    class WallPaperResourceProperty
    {
        public WallPaperResourceProperty()
        {
        }

        public string type { get; set; }
        public string path { get; set; }
    }
}
