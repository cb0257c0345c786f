/*
 * Routes macOS distributed notifications to .NET events for one session. The two Bind methods each
 * create a NotificationSubscription for a notification name and store the CommandBinding under
 * that same name. When a notification arrives, the handler looks the binding up by the
 * notification's name and raises FetchEventFired or ClientCallbackFired. Callback bindings are
 * one-shot and are unbound as soon as their notification is handled, while the fetch-event binding
 * stays until disposal. The dictionaries are created in OnInitialized, so binding relies on the
 * base resource having been initialized first.
 */
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pridanor.Agent.Mac.Fetch
{
    public class MacFetchEventAggregator : SessionResource, IFetchEventAggregator
    {
        /// <summary>
        /// Every fetch event uses this one name, and Bind keys on the name, so an aggregator holds
        /// at most one fetch-event binding at a time.
        /// </summary>
        public const string FETCH_EVENT_OUTGOING_NOTIFICATION_NAME = "lordator.fetch.event";
        /// <summary>
        /// The numeric event id is appended to this prefix, so event id 42 gives this prefix
        /// followed by "42".
        /// </summary>
        public const string CALLBACK_NOTIFICATION_BASE_NAME = "lordator.plugin.event.";

        private Core.ILogger logger;
        /// <summary>
        /// Both dictionaries are keyed by notification name and are filled together in Bind.
        /// </summary>
        private Dictionary<string, CommandBinding> commandBindings;
        private Dictionary<string, NotificationSubscription> subscriptions;

        public event EventHandler<FetchEventArgs> FetchEventFired;
        public event EventHandler<CallbackEventArgs> ClientCallbackFired;

        public MacFetchEventAggregator(string sessionId, Core.ILogger logger) : base(sessionId)
        {
            logger.ThrowOnNull(() => logger);
            this.logger = logger;
        }

        protected override void OnInitialized()
        {
            commandBindings = new Dictionary<string, CommandBinding>();
            subscriptions = new Dictionary<string, NotificationSubscription>();
        }

        protected override void OnDisposed()
        {
            logger.WriteInfo($"Cleaning up CommandBindings and NotificationSubscriptions for {SessionId}");
            commandBindings.Clear();
            
            foreach (var item in subscriptions)
                item.Value.Dispose();

            subscriptions.Clear();
        }

        /// <summary>
        /// Binds a command to a one-shot callback notification whose name ends in eventId. If that
        /// id is already bound, Bind keeps the existing binding, yet a new binding object is still
        /// returned.
        /// </summary>
        public CommandBinding BindCommandToCalback(string commandName, string eventName, int eventId, CommandResponseFormat responseFormat)
        {
            commandName.ThrowOnNullOrWhiteSpace(() => commandName);
            eventName.ThrowOnNullOrWhiteSpace(() => eventName);
            // Zero and negative ids are rejected. The id becomes the name suffix that
            // HandleNotificationWithCallback later splits back out.
            if (eventId <= 0) throw new ArgumentException("must be greater than 0", "eventId");

            var notificationName = GetCallbackNotificationName(eventId);

            var commandBinding = new FetchEventCommandBinding(SessionId, commandName, eventName, responseFormat);
            Bind(notificationName, commandBinding, HandleNotificationWithCallback);
            return commandBinding;
        }

        /// <summary>
        /// Returns a fresh binding even when an earlier fetch-event binding already holds the name,
        /// because Bind keeps the first one.
        /// </summary>
        public CommandBinding BindCommandToFetchEvent(string commandName)
        {
            commandName.ThrowOnNullOrWhiteSpace(() => commandName);

            var commandBinding = new CommandBinding(SessionId, commandName, CommandResponseFormat.SingleValue);
            Bind(FETCH_EVENT_OUTGOING_NOTIFICATION_NAME, commandBinding, HandleNotificationWithFetchEvent);
            return commandBinding;
        }


        /// <summary>
        /// bindingKey is a notification name. Returns null instead of throwing when nothing is
        /// bound under it.
        /// </summary>
        public CommandBinding GetCommandBinding(string bindingKey)
        {
            var commandBinding = IsNotificationSubscribed(bindingKey) ? commandBindings[bindingKey] : null;
            return commandBinding;
        }

        private bool IsNotificationSubscribed(string notificationName)
        {
            return commandBindings.ContainsKey(notificationName);
        }

        /// <summary>
        /// Finds the binding for the notification and removes it so later notifications with the
        /// same name are ignored. It then parses the payload as JSON if the binding asks for that
        /// and raises ClientCallbackFired. Any exception is logged and swallowed.
        /// </summary>
        void HandleNotificationWithCallback(Foundation.NSNotification notification)
        {
            var eventRaw = notification.Object;
            try
            {
                // Takes the text after the last dot, so a name ending in ".17" yields "17". The id
                // stays a string in the event args.
                var eventId = notification.Name.Split('.').Last();
                var binding = GetCommandBinding(notification.Name);
                if (binding == null)
                {
                    logger.WriteWarning($"In ReadFetchEventFromNotification, unable to find binding for notification {notification.Name}, session: {SessionId}");
                    return;
                }

                // Unbinding before the event is raised makes each callback binding fire at most
                // once.
                Unbind(notification.Name);

                // For JsonAsText the notification object is turned into text and parsed into a
                // Json.NET object graph. Other formats pass the raw object through.
                object data = binding.ResponseFormat == CommandResponseFormat.JsonAsText
                    ? JsonConvert.DeserializeObject(eventRaw.ToString())
                    : eventRaw;

                if (ClientCallbackFired != null)
                    ClientCallbackFired(this, new CallbackEventArgs()
                    {
                        name = binding.CommandName,
                        data = data,
                        eventId = eventId
                    });
                else
                    logger.WriteWarning("eventHandler is null");
            }
            catch(Exception e)
            {
                logger.WriteError($"In ReadCallbackFromNotification()", e);
            }
        }

        private void HandleNotificationWithFetchEvent(Foundation.NSNotification notification)
        {
            // This is read outside the try so the catch block can put the raw JSON in its log
            // message.
            var eventRepresentation = notification.Object.ToString();
            try
            {
                // Parsing runs before the binding lookup, so malformed JSON is logged even when no
                // binding exists.
                var fetchEvent = FetchEvent.CreateFromJson(eventRepresentation);
                var binding = GetCommandBinding(notification.Name);
                if (binding == null)
                {
                    logger.WriteWarning($"In ReadFetchEventFromNotification, unable to find binding for notification {notification.Name}, session: {SessionId}");
                    return;
                }

                // Unlike the callback path, nothing is logged when there is no subscriber, and the
                // binding stays in place for later notifications.
                if (FetchEventFired != null)
                {
                    var eventArgs = FetchEventArgs.Create(binding.SessionId, binding.CommandName, fetchEvent);
                    FetchEventFired(this, eventArgs);
                }
            }
            catch (Exception e)
            {
                var message = $"In ReadFetchEventFromNotification, unable to handle stream for notification: {notification.Name}, json: {eventRepresentation}";
                logger.WriteError(message, e);
            }
        }

        /// <summary>
        /// Subscribes only if the name is not yet bound. A second call for the same name does
        /// nothing and keeps the first binding and handler.
        /// </summary>
        private void Bind(string notificationName, CommandBinding binding, Action<Foundation.NSNotification> notificationHandler)
        {
            if (!IsNotificationSubscribed(notificationName))
            {
                var subscription = new NotificationSubscription(notificationName, notificationHandler);
                subscription.Subscribe();
                commandBindings[notificationName] = binding;
                subscriptions[notificationName] = subscription;
            }
        }

        /// <summary>
        /// Removing the binding makes IsNotificationSubscribed report false, and disposing the
        /// subscription removes its observer. The indexer throws KeyNotFoundException if no
        /// subscription is stored under the name.
        /// </summary>
        private void Unbind(string notificationName)
        {
            commandBindings.Remove(notificationName);

            NotificationSubscription subscription = subscriptions[notificationName];
            subscription.Dispose();
        }

        private static string GetCallbackNotificationName(int eventId)
        {
            return CALLBACK_NOTIFICATION_BASE_NAME + eventId.ToString();
        }
    }
}
