/*
 * Holds one shared manager that builds a wallpaper tile for each property and keeps every tile it
 * built, in creation order. getPaperItems returns the live list itself, so callers see later
 * additions and any change they make to it.
 */
namespace GarvoNia.Components
{
    using GarvoNia.Common;
    using System;
    using System.Collections.Generic;

    class ComponentsMgr
    {
        private static ComponentsMgr s_instance = new ComponentsMgr();
        private List<PaperItemBase> m_userPictureList = new List<PaperItemBase>();   
        private ComponentsMgr()
        {

        }
        /// <summary>
        /// 获取ComponentsMgr对象
        /// </summary>
        public static ComponentsMgr ComponentsManager()
        {
            return s_instance;
        }

        //依据给的数据类型（静/动态图）选择给出静动态图管理图片
        public PaperItemBase createPaperItem(WallPaperProperty pro)
        {
            PaperItemBase myPic=null;
            // A property with fewer than two tags, or a tile constructor that throws, yields null
            // and leaves the list unchanged.
            try
            {
                if (pro.tags[1] == "dynamic")
                {
                    myPic = new PaperItem(pro);
                }
                else
                {
                    myPic = new PaperItemStatic(pro);
                }
            }
            catch(Exception)
            {
                return null;
            }
          
            m_userPictureList.Add(myPic);
            return myPic;
        }


        public List<PaperItemBase> getPaperItems()
        {
            return m_userPictureList;
        }
    }
}
