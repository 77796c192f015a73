/*
 * Base control for the wallpaper tiles. It holds the wallpaper property, the first-tile flag and
 * the callback invoked when a tile becomes the desktop. Download and reset are virtual no-ops here
 * for derived tiles to override. CheckResourceExist decides whether a resource is already on disk:
 * either a folder with a resource.meta that names an existing file, or a zip of the same name
 * still waiting to be unpacked.
 */
using System.IO;
using GarvoNia.Common;
using Newtonsoft.Json;

namespace GarvoNia.Components
{
    /// <summary>
    /// 壁纸管理组件基类
    /// </summary>
    public class PaperItemBase : System.Windows.Controls.UserControl
    {
        private WallPaperProperty      m_property;     //资源属性
        private bool                   m_isFirstOne;
        private SetWallPaperFunc m_setItemCallBack;

        

        public PaperItemBase(WallPaperProperty pro)
        {
            m_property = pro;
        }

        public virtual void StartDownLoadWallPaper() 
        {
        }

        public virtual void ResetWallPaperResource()
        {
        }

        public WallPaperProperty myProperty
        {
            get
            {
                return m_property;
            }
        }


        public bool IsFirstOne
        {
            get
            {
                return m_isFirstOne;
            }

            set
            {
               m_isFirstOne = value;
            }
        }

        public SetWallPaperFunc SetItemCallBack
        {
            get
            {
                return m_setItemCallBack;
            }

            set
            {
                m_setItemCallBack = value;
            }
        }

        /// <summary>
        /// This is the second tag of the property, the same value the manager checks for "dynamic";
        /// reading it throws if there are fewer than two tags.
        /// </summary>
        public string PaperItemType
        {
            get
            {
                return myProperty.tags[1];
            }
        }

        /// <summary>
        /// 检查资源是否已存在
        /// </summary>
        /// <param name="_filePath">资源文件路径</param>
        /// <returns></returns>
        public bool CheckResourceExist(string _filePath)
        {
            string metaFilePath = null;
            string dynFilePath = null;

            try
            {
                // 获取指定路径下的所有文件(不含子文件夹)
                if (Directory.Exists(_filePath))
                {
                    // Only the folder's own files are searched for resource.meta; subfolders are
                    // ignored.
                    string[] filepaths = Directory.GetFiles(_filePath);
                    foreach (string filepath in filepaths)
                    {
                        if (Path.GetFileName(filepath) == "resource.meta")
                        {
                            metaFilePath = filepath;
                            break;
                        }
                    }


                    if(metaFilePath != null && File.Exists(metaFilePath))
                    {                      
                        // The meta file's path field is joined to the folder, so for example abc
                        // plus x.mp4 gives abc\x.mp4. A null path makes Combine throw, which the
                        // catch turns into false.
                        var tmp = JsonConvert.DeserializeObject<WallPaperResourceProperty>(File.ReadAllText(metaFilePath));
                        if(tmp != null)
                            dynFilePath = Path.Combine(_filePath, tmp.path);    
                    }
                }


                


                if(dynFilePath != null && File.Exists(dynFilePath))
                {
                    return true;
                }
                else
                {
                    // Even without a valid extracted folder, a zip still waiting to be unpacked
                    // counts as downloaded.
                    if (File.Exists(_filePath + ".zip"))
                    //查找没有解压的压缩包，如果存在 依然显示已下载的
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch
            {          
                return false;
            }
        }
    }
}
