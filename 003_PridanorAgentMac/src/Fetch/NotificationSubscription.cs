/*
 * Wraps one observer registration on the macOS distributed notification center. Subscribe
 * registers this object for notifications with the given name, each delivery is forwarded to the
 * supplied callback, and disposing removes the observer.
 */
using Foundation;
using System;

namespace Pridanor.Agent.Mac.Fetch
{
    public class NotificationSubscription : NSObject
    {
        /// <summary>
        /// This center is shared by every instance. RemoveObserver(this) acts on this instance
        /// only, so disposing one subscription leaves the others registered.
        /// </summary>
        static NSDistributedNotificationCenter notificationCenter = NSDistributedNotificationCenter.DefaultCenter as NSDistributedNotificationCenter;

        /// <summary>
        /// This selector name must match the Export attribute below, including the trailing colon
        /// that marks its single argument.
        /// </summary>
        private const string HandleNotificationName = "HandleNotification:";

        public string Name { get; private set; }

        private Action<NSNotification> notificationCallback;

        public NotificationSubscription(string name, Action<NSNotification> notificationCallback)
        {
            name.ThrowOnNullOrWhiteSpace(() => name);
            notificationCallback.ThrowOnNull(() => notificationCallback);

            Name = name;
            this.notificationCallback = notificationCallback;
        }

        public void Subscribe()
        {
            // A null object argument means notifications with this name are received from any
            // sender.
            notificationCenter.AddObserver(this, new ObjCRuntime.Selector(HandleNotificationName), Name, null);
        }

        protected override void Dispose(bool disposing)
        {
            // The observer is removed before the base releases the native object, so the center
            // keeps no registration for it.
            notificationCenter.RemoveObserver(this);
            base.Dispose(disposing);
        }


        [Export(HandleNotificationName)]
        public void HandleNotification(NSNotification notification)
        {
            notificationCallback.Invoke(notification);
        }
    }
}
