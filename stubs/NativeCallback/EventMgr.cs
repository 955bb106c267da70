// Stand-in for the NativeCallback library: the hub through which native code (the engine's
// system-mixer watcher) calls back into the program by event name. Observers register a handler
// and the dispatcher of the thread it must run on; no native side calls them here.
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace NativeCallback
{
    public class EventMgr
    {
        private static readonly EventMgr s_instance = new EventMgr();
        private readonly Dictionary<string, List<Action<object>>> m_observers = new Dictionary<string, List<Action<object>>>();

        public static EventMgr GetInstance()
        {
            return s_instance;
        }

        public void Observe<T>(string sEventName, Action<T> handler, Dispatcher dispatcher)
        {
            lock (m_observers)
            {
                if (!m_observers.TryGetValue(sEventName, out var list))
                    m_observers[sEventName] = list = new List<Action<object>>();
                list.Add(value => dispatcher.BeginInvoke(handler, (T)value));
            }
        }
    }
}
