using System;
using System.Threading;

namespace Pridanor.Common
{
    public static class EventUtils
    {
        /// <summary>
        /// Calls each handler of the event on a thread-pool thread with the given arguments.
        /// A null event does nothing.
        /// </summary>
        public static void FireEventAsync(Delegate eventDelegate, params object[] args)
        {
            if (eventDelegate == null)
                return;

            foreach (Delegate handler in eventDelegate.GetInvocationList())
            {
                Delegate target = handler;
                ThreadPool.QueueUserWorkItem(state => target.DynamicInvoke(args));
            }
        }
    }
}
