/*
 * Base for objects owned by one session, with hooks that run at construction and at disposal.
 */
using System;

namespace Pridanor.Agent.Core.Models
{
    public abstract class SessionResource : IDisposable, ISessionResource
    {
        public virtual string SessionId { get; private set; }
        protected SessionResource(string sessionId)
        {
            sessionId.ThrowOnNullOrWhiteSpace(() => sessionId); // cannot make a session resource without a session id

            SessionId = sessionId;

            // This runs from the base constructor, before any derived constructor or object
            // initializer has set its own fields.
            OnInitialized();
        }

        public void Dispose()
        {
            OnDisposed();
        }

        protected virtual void OnInitialized() { }
        protected virtual void OnDisposed() { }
    }
}
