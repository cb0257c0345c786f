/*
 * Thread-safe map from session id to a disposable per-session resource. Every dictionary access
 * takes lockObj, which Lock exposes so callers can hold it across several calls.
 */
using Pridanor.Agent.Core.Models;
using System;
using System.Collections.Generic;

namespace Pridanor.Agent.Core
{
	public class SessionResourceCollection<T> where T : class, ISessionResource, IDisposable
	{
		private readonly object lockObj = new object();
		private Dictionary<string, T> items = new Dictionary<string, T>();

		public object Lock => lockObj;

		protected void AddResource(T value)
		{
			lock (lockObj)
			{
				// Dictionary.Add throws on a duplicate session id.
				items.Add(value.SessionId, value);
			}
		}

        protected T GetResource(string sessionId, bool createIfNotFound = false)
		{
			T item = null;
			lock (lockObj)
			{
				if (items.TryGetValue(sessionId, out item))
				{
					return item;
				}
				if (createIfNotFound)
				{
					item = CreateObject(sessionId);
					// AddResource re-enters lockObj here, which C# locks allow on the same thread.
					// The default CreateObject needs a public constructor that takes only the
					// session id.
					AddResource(item);
				}
			}
			return item;
		}

		protected virtual T CreateObject(string sessionId)
		{
			return (T)Activator.CreateInstance(typeof(T), new object[] { sessionId });
		}

		public void CleanUpSession(string sessionId)
		{
			T item = null;
			lock (lockObj)
			{
				if (items.TryGetValue(sessionId, out item))
				{
					items.Remove(sessionId);
				}
			}
			// Dispose runs after the lock is released.
			if (item != null)
				item.Dispose();
		}

		public bool Contains(string sessionId)
		{
			lock (lockObj)
			{
				return items.ContainsKey(sessionId);
			}
		}
	}
}
