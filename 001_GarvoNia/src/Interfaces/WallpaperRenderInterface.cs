/*
 * Wraps a native render library behind one shared object that holds a single native wallpaper
 * handle, along with two Windows calls for checking desktop composition and launching a command.
 * Start creates the handle and, when creation fails, force-closes the render core and schedules
 * itself again. While the handle is zero, Render returns -1 and SetPause and CloseWallPaper do
 * nothing. CloseWallPaper resets the handle to zero, so a later Start creates a fresh one.
 */
using GarvoNia.Common;
using System;
using System.Runtime.InteropServices;

namespace GarvoNia.Interfaces
{
    class WallpaperRenderInterface
    {
        #region export function
        [DllImport("mhRenderCore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "wallpaper_create")]
        public static extern IntPtr wallpaper_create();

        [DllImport("mhRenderCore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "wallpaper_destroy")]
        public static extern void wallpaper_destroy(IntPtr instance);

        /// <summary>
        /// The byte array is passed as a pointer to its first element, so its encoding and any
        /// terminator are the caller's to supply.
        /// </summary>
        [DllImport("mhRenderCore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "wallpaper_set_resource")]
        public static extern int wallpaper_set_resource(IntPtr instance, [MarshalAs(UnmanagedType.LPArray)] byte[] path);

        [DllImport("mhRenderCore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "wallpaper_set_paused")]
        public static extern int wallpaper_set_paused(IntPtr instance, bool value);
        #endregion
        #region dwm api 
        [DllImport("dwmapi.dll")]
        public static extern int DwmIsCompositionEnabled(out bool enabled);
        #endregion
        #region kernel32.dll
        [DllImport("kernel32.dll")]
        public static extern int WinExec(string exeName, int operType);
        #endregion

        static WallpaperRenderInterface _instance;
        public static WallpaperRenderInterface Instance()
        {
            if (_instance == null)
            {
                _instance = new WallpaperRenderInterface(IntPtr.Zero);
            }
            return _instance;
        }
        /// <summary>
        /// Zero means no native wallpaper exists; the wallpaper methods check this before calling
        /// into the library.
        /// </summary>
        IntPtr native_instance_ = IntPtr.Zero;

        private WallpaperRenderInterface(IntPtr handle)
        {
        }

        public void CloseWallPaper()
        {
            if (native_instance_ == IntPtr.Zero)
                return;
            wallpaper_destroy(native_instance_);
            native_instance_ = IntPtr.Zero;
        }
        public int Render(byte[] path)
        {
            if (native_instance_ == IntPtr.Zero)
                return -1;
            return wallpaper_set_resource(native_instance_, path);
        }
        public void SetPause(bool value)
        {
            if (native_instance_ == IntPtr.Zero)
                return;
            wallpaper_set_paused(native_instance_, value);
        }

        public void Start()
        {
            if (native_instance_ == IntPtr.Zero)
            {
                native_instance_ = wallpaper_create();
                if (native_instance_ == IntPtr.Zero)
                {

                    // After a failed create, the render core is force-closed and Start is
                    // registered again with TimerMgr at 5000.0 with a count of 1; each further
                    // failure registers another retry the same way.
                    MHCommon.force_close_rendercore();
                    TimerMgr.Instance().regist_timer(() =>
                    {
                        Start();
                    }, 5000.0, 1);
                }
            }
        }
        public bool IsRunning()
        {
            return native_instance_ != IntPtr.Zero;
        }

        public bool GetIsAeroEnabled()
        {
            bool aeroEnabled = false;
            // The returned status code is discarded; only the out value is returned.
            DwmIsCompositionEnabled(out aeroEnabled);
            return aeroEnabled;
        }

        public int ExecuteWinExec(string command, int opertype)
        {
            return WinExec(command, opertype);
        }
    }
}
