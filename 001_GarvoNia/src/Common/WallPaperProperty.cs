/*
 * A plain record of settable properties describing a wallpaper: its name, tags, size, author,
 * resource URLs keyed by string, rate, MIME type, ids and description.
 */
using System.Collections.Generic;

namespace GarvoNia.Common
{
    public class WallPaperProperty
    {
        public WallPaperProperty()
        {
        }

        public string wp_name { get; set; }
        public List<string> tags { get; set; }
        public int fsize { get; set; }
        public string author_name { get; set; }
        public Dictionary<string, string>  resource_url { get; set; }
        public string rate { get; set; }
        public string mime { get; set; }
        public string wp_id { get; set; }
        public string author_id { get; set; }
        public string desc { get; set; }
    }
}
