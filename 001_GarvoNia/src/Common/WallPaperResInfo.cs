/*
 * Data shapes for a wallpaper list response. WallPaperInfos holds a success flag, a count and a
 * list of WallPaperInfo entries, and each entry carries ids, titles, media URLs, timestamps and
 * custom attributes.
 */
using System.Collections.Generic;


namespace GarvoNia.Common
{
    public class WallPaperInfos
    {
        public WallPaperInfos()
        {
        }

        public List<WallPaperInfo> result { get; set; }
        public bool succ { get; set; }
        public int count { get; set; }
    }
    public class WallPaperInfo
    {
        public WallPaperInfo()
        {
        }
        public string id { get; set; }
        public string code { get; set; }
        public string title { get; set; }
        public string url { get; set; }
        public long showtime { get; set; }
        public long updateTime { get; set; }
        public string author { get; set; }
        public string imageFileId { get; set; }
        /// <summary>
        /// WallPaperItem uses imageUrl as the icon address and url as the video address.
        /// </summary>
        public string imageUrl { get; set; }
        public string redirectUrl { get; set; }
        public string commnet { get; set; }
        public int type { get; set; }
        public string ckName { get; set; }
        public string shortTitle { get; set; }
        public string subTitle { get; set; }
        public string latestVersion { get; set; }
        public string resourceUrls { get; set; }
        public string resourceInfos { get; set; }
        public List<string> customNameIds { get; set; }
        public List<string> customValues { get; set; }
        /// <summary>
        /// WallPaperItem reads the "Poster" entry here as its preview URL and falls back to url
        /// when it is absent.
        /// </summary>
        public Dictionary<string, string> customAttrInfos { get; set; }
    }
}
