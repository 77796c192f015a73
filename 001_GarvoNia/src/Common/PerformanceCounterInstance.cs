using System;
using System.Diagnostics;
using GarvoNia.Dialogs;
using GarvoNia.Interfaces;

namespace GarvoNia.Common
{
    /// <summary>
    /// The "optimize" setting: watches the total CPU load and pauses the wallpaper while it stays high.
    /// </summary>
    public class PerformanceCounterInstance
    {
        private static PerformanceCounterInstance _instance;

        public static PerformanceCounterInstance Instance()
        {
            if (_instance == null)
            {
                _instance = new PerformanceCounterInstance();
            }
            return _instance;
        }

        private const double SAMPLE_MS = 5000.0;
        /// <summary>
        /// The gap between 80 and 50 keeps a load near one limit from toggling the pause. Three
        /// samples of 80 or more, about 15 s, pause; one sample under 50 resumes.
        /// </summary>
        private const float HIGH_LOAD = 80;
        private const float LOW_LOAD = 50;
        /// <summary>
        /// High samples in a row before the pause.
        /// </summary>
        private const int HIGH_TIMES = 3;

        private PerformanceCounter m_counter;
        private bool m_optimize;
        private bool m_paused = false;
        private bool m_notified = false;
        private int m_highCount = 0;

        public void Init()
        {
            m_optimize = Config.Instance().GetBoolValue("optimize");
            try
            {
                m_counter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                // The first reading of this counter is 0, so it is taken here and the first timed
                // sample is real.
                m_counter.NextValue();
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite("init PerformanceCounter fail: " + ex.Message);
                // With no counter no timer is set, and the wallpaper is never paused for load.
                return;
            }
            TimerMgr.Instance().regist_timer(() => OnSample(m_counter.NextValue()), SAMPLE_MS, -1);
        }

        private void OnSample(float load)
        {
            if (!m_optimize)
            {
                return;
            }
            // Any sample under 80 resets the count. While optimize is off the count is not touched
            // and keeps its last value.
            m_highCount = load >= HIGH_LOAD ? m_highCount + 1 : 0;
            if (!m_paused && m_highCount >= HIGH_TIMES)
            {
                m_paused = true;
                LogWriter.LogWrite(string.Format("cpu {0:F0}%, pause wallpaper", load));
                WallpaperRenderInterface.Instance().SetPause(true);
                // Shown once until ResetOptimizeNotify, not on every pause.
                if (!m_notified && Config.Instance().GetBoolValue("optimize_notify"))
                {
                    m_notified = true;
                    RightBottomTipsDialog.Instance().showAnimation();
                }
            }
            else if (m_paused && load < LOW_LOAD)
            {
                Resume();
            }
        }

        private void Resume()
        {
            m_paused = false;
            m_highCount = 0;
            WallpaperRenderInterface.Instance().SetPause(false);
        }

        public void SetOptimizeOption(bool optimizeState)
        {
            m_optimize = optimizeState;
            // Turning optimize off resumes at once, so the wallpaper never stays paused.
            if (!optimizeState && m_paused)
            {
                Resume();
            }
        }

        public void ResetOptimizeNotify()
        {
            m_notified = false;
        }
    }
}
