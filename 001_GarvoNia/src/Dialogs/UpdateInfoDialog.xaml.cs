/*
 * Shows update notes in a shared, lazily created window. The constructor posts an empty JSON
 * object to the update-info URL and joins each returned entry's title and content into the text
 * box. It falls back to a fixed message when the reply deserializes to null or anything throws.
 * Closing only hides the window, so the notes are fetched once per instance.
 */
using System;
using System.Collections.Generic;
using GarvoNia.Common;
using Newtonsoft.Json;

namespace GarvoNia.Dialogs
{
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Shape of one entry in the server's JSON list; only title and content are shown.
    /// </summary>
    public class UpdateInfoProperty
    {
        public string content { get; set; }
        public string date_end { get; set; }
        public string date_start { get; set; }
        public string title { get; set; }
    }


    /// <summary>
    /// UpdateInfoDialog.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateInfoDialog : Window
    {
        private static UpdateInfoDialog _instance = null;

        public static UpdateInfoDialog Instance()
        {
            if (_instance == null)
            {
                _instance = new UpdateInfoDialog();
            }
            return _instance;
        }

        private string test_str = "更新1.0.0.43\n①增加cpu状态检测机制，可选自动进入节能睡眠状态\n②优化强制kill进程导致正在下载壁纸无法使用问题\n③增加功能双击打开主界面\n④修改已知bug";

        public UpdateInfoDialog()
        {
            InitializeComponent();
            LoadUpdateInfo();
        }

        /// <summary>
        /// 从服务器获取更新信息
        /// </summary>
        private void LoadUpdateInfo()
        {
            String updateInfoContent = string.Empty;
            try
            {
                string postdata = "{}";
                LogWriter.LogWrite("request updateinfo data~ ");
                List<UpdateInfoProperty> updateInfoPropertyList = JsonConvert.DeserializeObject<List<UpdateInfoProperty>>(HttpPostHelper.Post(MHCommon.GetUpdateInfoUrl(), postdata));
                // An empty list is not null, so it leaves the text box empty instead of showing
                // the fallback.
                if (updateInfoPropertyList == null)
                {
                    updateInfoContent = "暂无更新消息~";
                }
                else
                {
                    foreach (var item in updateInfoPropertyList)
                    {
                        // Entries are joined as title, newline, content, newline, with an extra
                        // newline between entries. For example, the entries A/a and B/b give
                        // "A\na\n\nB\nb\n".
                        if (updateInfoContent != string.Empty)
                        {
                            updateInfoContent += "\n";
                        }
                        updateInfoContent += item.title;
                        updateInfoContent += "\n";
                        updateInfoContent += item.content;
                        updateInfoContent += "\n";
                    }
                }
            }
            catch (Exception)
            {
                LogWriter.LogWrite("request updateinfo fail~ ");
                updateInfoContent = "暂无更新消息~";
            }
            update_info_textbox.Text = updateInfoContent;
        }

        private void DragMoveWindow(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Min_close_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }
    }
}
