using System;
using System.Collections.Generic;
using System.Threading;

namespace GarvoNia.Common
{
    /// <summary>
    /// Named events between the managers and the windows. Receivers run on the thread that called
    /// InitEventMgr (the UI thread); receivers registered before it stay.
    /// </summary>
    public class EventMgr
    {
        private class Recver
        {
            public int id;
            public Action action;
            public bool repeat;
        }

        private static EventMgr _instance;

        public static EventMgr Instance()
        {
            if (_instance == null)
            {
                _instance = new EventMgr();
            }
            return _instance;
        }

        private readonly object m_lock = new object();
        private readonly Dictionary<string, List<Recver>> m_recvers = new Dictionary<string, List<Recver>>();
        private int m_nextId = 0;
        private SynchronizationContext m_context;
        private int m_threadId = -1;

        public void InitEventMgr()
        {
            m_context = SynchronizationContext.Current;
            m_threadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// repeat false: the receiver is dropped after it ran once. Returns the id that
        /// unregister_event_recver takes.
        /// </summary>
        public int register_event_recver(string name, Action action, bool repeat)
        {
            lock (m_lock)
            {
                List<Recver> list;
                if (!m_recvers.TryGetValue(name, out list))
                {
                    list = new List<Recver>();
                    m_recvers[name] = list;
                }
                Recver recver = new Recver { id = m_nextId++, action = action, repeat = repeat };
                list.Add(recver);
                return recver.id;
            }
        }

        public void unregister_event_recver(string name, int id)
        {
            lock (m_lock)
            {
                List<Recver> list;
                if (m_recvers.TryGetValue(name, out list))
                {
                    list.RemoveAll(r => r.id == id);
                }
            }
        }

        /// <summary>
        /// Runs the receivers of name at once on the UI thread, or posts them to it from any other.
        /// </summary>
        public void send_event(string name)
        {
            if (m_context != null && Thread.CurrentThread.ManagedThreadId != m_threadId)
            {
                m_context.Post(state => dispatch_event(name), null);
                return;
            }
            dispatch_event(name);
        }

        private void dispatch_event(string name)
        {
            List<Recver> recvers;
            lock (m_lock)
            {
                List<Recver> list;
                if (!m_recvers.TryGetValue(name, out list))
                {
                    return;
                }
                recvers = new List<Recver>(list);
                list.RemoveAll(r => !r.repeat);
            }
            foreach (Recver recver in recvers)
            {
                recver.action();
            }
        }
    }
}
