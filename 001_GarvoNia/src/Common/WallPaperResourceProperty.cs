/*
 * A plain record that pairs a resource type string with a path.
 */
namespace GarvoNia.Common
{
    class WallPaperResourceProperty
    {
        public WallPaperResourceProperty()
        {
        }

        public string type { get; set; }
        public string path { get; set; }
    }
}
