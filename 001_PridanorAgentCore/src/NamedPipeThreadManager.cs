/*
 * Keeps every thread started through Start for one session and calls Abort on each of them when
 * the session resource is disposed.
 */
using System.Collections.Generic;
using System.Threading;
using Pridanor.Agent.Core.Models;

namespace Pridanor.Agent.Core
{
    public class NamedPipeThreadManager : SessionResource
    {
        private List<Thread> threads = new List<Thread>();

        public NamedPipeThreadManager(string sessionId) : base(sessionId)
        {
        }

        /// <summary>
        /// The thread must not have been started yet; otherwise Thread.Start throws after the
        /// thread is already recorded.
        /// </summary>
        public void Start(Thread thread)
        {
            threads.Add(thread);
            thread.Start();
        }

        protected void AbortAllThreads()
        {
            if (threads == null || threads.Count == 0)
                return;

            foreach (var t in threads)
            {
                t.Abort();
            }
        }

        protected override void OnDisposed()
        {
            AbortAllThreads();
        }
    }
}
