/*
 * Pairs each fetch task with an optional error text, and keeps a session-owned list of such
 * results whose Dispose disposes their tasks.
 */
using Pridanor.Agent.Core.Models;
using System.Collections.Generic;

namespace Pridanor.Agent.Core.Fetch.Tasks
{
    public class FetchTaskResult
    {
        public IFetchTask Task { get; private set; }
        public string Error { get; private set; }

        private FetchTaskResult()
        {
            Task = null;
            Error = null;
        }

        /// <summary>
        /// The private constructor forces creation through these factories, and both of them
        /// require a task. Called without an error, this gives the same result as Create, with
        /// Error left null.
        /// </summary>
        public static FetchTaskResult CreateWithError(IFetchTask task, string error = null)
        {
            task.ThrowOnNull(() => task); // result needs a valid task to be made

            return new FetchTaskResult
            {
                Task = task,
                Error = error
            };
        }

        public static FetchTaskResult Create(IFetchTask task)
        {
            task.ThrowOnNull(() => task); // result needs a valid task to be made

            return new FetchTaskResult
            {
                Task = task
            };
        }
    }

    public class FetchTaskResults : ISessionResource
    {
        public string SessionId { get; private set; }
        public List<FetchTaskResult> Items { get; private set; }

        public FetchTaskResults(string sessionId)
        {
            sessionId.ThrowOnNullOrWhiteSpace(() => sessionId); // cannot have task results not owned by session

            SessionId = sessionId;

            Items = new List<FetchTaskResult>();
        }

        public void Dispose()
        {
            foreach (FetchTaskResult item in Items)
            {
                // Tasks are disposed in list order; an exception from one of them stops the rest,
                // because nothing here catches it.
                if (item.Task != null) item.Task.Dispose();
            }
        }
    }
}
