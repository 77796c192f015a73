using GarvoNia.Dialogs;
using Newtonsoft.Json;


namespace GarvoNia.Common
{
    /// <summary>
    /// Static helpers that report app start to a log service and send user feedback.
    /// </summary>
    class WallPaperLog
    {
        public WallPaperLog()
        {
        }
        static bool is_first = true;
        static string last_res = "";
        public static void LogStartTime()
        {
            string url;
            // Published builds use the https endpoint, others the http one. Both send the same
            // fixed query content.
            if(MHCommon.GetIsPublished())
            {
                url = string.Concat("https://clientlog.example/query?Content=%7B%22alias%22%3A%7B%7D%2C%20%22school%22%3A1%2C", "%20%22uid%22%3A111%2C%20%22new_log%22%3A%7B%22wallpaper_open%22%3A1%7D%2C%20%22grade%22%3A69%2C%20%22hostnum%22%3A30%7D&l", "ogfile=wallpaper&Tag=wallpaper");
            }
            else
            {
                url = string.Concat("http://datacenter.example/dc/save_client_log?Content=%7B%22alias%22%3A%7B%7D%2C%20%22school%22%3A1%2C", "%20%22uid%22%3A111%2C%20%22new_log%22%3A%7B%22wallpaper_open%22%3A1%7D%2C%20%22grade%22%3A69%2C%20%22hostnum%22%3A30%7D&l", "ogfile=wallpaper&Tag=wallpaper");
            }
            HttpPostHelper.Get(url);
        }

        public static void LogExitTime()
        {
        }

        public static void LogCurrentRes(string resName)
        {
        }

        /// <summary>
        /// Posts the feedback text keyed by the machine's MAC address. The success box is shown
        /// only when the server answers; an empty answer means the post failed.
        /// </summary>
        public static void SuggestionCommit(string text)
        {
            string prefix = "Suggestion";
            string postData = string.Format("\"WallPaper_User_id\":\"{0}\",", MHCommon.GetMacAddress());
            postData += string.Format("\"{0}\":{1}", prefix, JsonConvert.ToString(text));
            // e.g. text "hi" yields {"WallPaper_User_id":"<mac>","Suggestion":"hi"}; quotes,
            // backslashes and line breaks in the text are escaped.
            postData = "{" + postData + "}";
            postData = HttpPostHelper.Post(MHCommon.GetFeedbackUrl(), postData);
            if (postData == "")
            {
                ComMessageBox.Instance().Show("提醒", "提交失败，请检查网络是否正常", null);
                return;
            }

            ComMessageBox.Instance().Show("提醒", "提交成功，谢谢您的反馈！", null);
        }
    }
}
