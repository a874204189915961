/*
 * Bundles a server with the thread working on it, a cancel signal for that thread and an exit
 * signal. RaiseCompletedEvent sets ExitEvent before telling subscribers, so a thread blocked on it
 * is released even when a handler throws; such exceptions are logged, not rethrown.
 */
using System;
using System.Threading;
using DMCStack.MediaServer;
using DMCStack.Utils;

namespace DMCStack.MediaServerAggregation
{
    class ThreadInfo
    {
        public Server MyServer;
        public Thread MyThread;
        public ManualResetEvent CancelEvent;
        public AutoResetEvent ExitEvent;

        public event EventHandler ThreadCompleted;
        public void RaiseCompletedEvent()
        {
            try
            {
                // An AutoResetEvent lets one waiter through and then resets itself.
                ExitEvent.Set();
                if (ThreadCompleted != null) ThreadCompleted(this, new EventArgs());
            }
            catch(Exception ex)
            {
                FileLogger.Instance.Log(LogLevel.CRITICAL, "RaiseCompletedEvent : " + ex);
            }
        }
    }
}
