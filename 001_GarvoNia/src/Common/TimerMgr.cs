/*
 * Runs actions on a fixed period for a set number of times. regist_timer queues items in m_waiting
 * until InitTimer captures the caller's SynchronizationContext and starts them, each on its own
 * System.Threading.Timer. Each tick counts down under m_lock on a pool thread, then posts the
 * action to the captured context, or runs it on the pool thread when none was captured. InitTimer
 * also adds a minute timer that sends NEW_DAY when the local date changes.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace GarvoNia.Common
{
    /// <summary>
    /// Timed actions, run on the thread that called InitTimer (the UI thread). Timers registered
    /// before InitTimer start with it.
    /// </summary>
    public class TimerMgr
    {
        private class TimerItem
        {
            public Action action;
            public double milliseconds;
            public int count;
            public Timer timer;
        }

        private static TimerMgr _instance;

        public static TimerMgr Instance()
        {
            if (_instance == null)
            {
                _instance = new TimerMgr();
            }
            return _instance;
        }

        private readonly object m_lock = new object();
        private readonly List<TimerItem> m_waiting = new List<TimerItem>();
        /// <summary>
        /// Set once by InitTimer and never cleared; from then on regist_timer starts timers at once
        /// instead of queueing them.
        /// </summary>
        private bool m_inited = false;
        private SynchronizationContext m_context;
        private DateTime m_day;

        public void InitTimer()
        {
            m_context = SynchronizationContext.Current;
            m_day = DateTime.Now.Date;
            lock (m_lock)
            {
                m_inited = true;
                foreach (TimerItem item in m_waiting)
                {
                    start_timer(item);
                }
                m_waiting.Clear();
            }
            // 日期变化时通知 NEW_DAY
            regist_timer(check_day, 60000.0, -1);
        }

        /// <summary>
        /// Runs action every milliseconds, count times; -1 runs it without end.
        /// </summary>
        public void regist_timer(Action action, double milliseconds, int count)
        {
            TimerItem item = new TimerItem { action = action, milliseconds = milliseconds, count = count };
            lock (m_lock)
            {
                if (m_inited)
                {
                    start_timer(item);
                }
                else
                {
                    m_waiting.Add(item);
                }
            }
        }

        private void start_timer(TimerItem item)
        {
            // The period is truncated to whole milliseconds (20.7 becomes 20) and is also the due
            // time, so the first run comes one period after start, not at once.
            long period = (long)item.milliseconds;
            item.timer = new Timer(state => on_tick(item), null, period, period);
        }

        private void on_tick(TimerItem item)
        {
            lock (m_lock)
            {
                // Ticks already queued on the pool can still arrive after the last run disposed
                // the timer; a count of 0 drops them.
                if (item.count == 0)
                {
                    return;
                }
                // With count 2, the first tick leaves 1 and runs, and the second leaves 0,
                // disposes the timer and runs; a count of -1 is never decremented, so it runs
                // without end.
                if (item.count > 0 && --item.count == 0)
                {
                    item.timer.Dispose();
                }
            }
            if (m_context != null)
            {
                m_context.Post(state => item.action(), null);
            }
            else
            {
                item.action();
            }
        }

        private void check_day()
        {
            DateTime today = DateTime.Now.Date;
            if (today != m_day)
            {
                m_day = today;
                EventMgr.Instance().send_event("NEW_DAY");
            }
        }
    }
}
