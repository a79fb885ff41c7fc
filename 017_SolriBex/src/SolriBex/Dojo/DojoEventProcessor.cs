using UnityEngine;
using System.Collections.Generic;
using SolriBex.Dojo.Domain;
using Newtonsoft.Json;
using SolriBex.Utilities.Logging;
using System;
using Logger = SolriBex.Utilities.Logging.Logger;

namespace SolriBex.Dojo
{
    /// <summary>
    /// Queues raw socket messages and dispatches them on the main thread in Update, routing
    /// environment setup events ahead of everything else.
    /// </summary>
    public class DojoEventProcessor : MonoBehaviour
    {
        private readonly Dictionary<string, Delegate> _eventHandlers = new Dictionary<string, Delegate>();

        /// <summary>
        /// Holds only set-environment events so they can run while ordinary events wait.
        /// </summary>
        private Queue<string> _systemMessageQueue = new Queue<string>();
        private Queue<string> _messageQueue = new Queue<string>();
        /// <summary>Guards both queues: messages arrive on the socket's thread and leave on the main thread.</summary>
        private readonly object _queueLock = new object();

        private const string SpecificEvent = "app/set-environment";

        /// <summary>
        /// When set and returning false, only setup events are processed; ordinary ones build up
        /// until it returns true.
        /// </summary>
        public Func<bool> EnvironmentSet;

        private void Start()
        {
            // Replaces the queue, dropping anything enqueued before Start.
            _messageQueue = new Queue<string>();
        }

        public void EnqueueMessage(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                // Parses once to route; a message without valid JSON throws here and is not
                // queued.
                var websocketEvent = JsonConvert.DeserializeObject<WebsocketEvent>(message);
                lock (_queueLock)
                {
                    (websocketEvent.eventName == SpecificEvent ? _systemMessageQueue : _messageQueue).Enqueue(message);
                }
            }
        }

        private void Update()
        {
            if (_messageQueue == null)
                return;

            // Setup events run first, whenever they arrive; ordinary events wait while
            // EnvironmentSet returns false.
            while (TryDequeue(_systemMessageQueue, out var systemMessage))
            {
                ProcessMessage(systemMessage);
            }

            if (EnvironmentSet != null && !EnvironmentSet())
            {
                return;
            }


            // Drains everything queued so far in one frame, in arrival order.
            while (TryDequeue(_messageQueue, out var message))
            {
                ProcessMessage(message);
            }
        }

        private bool TryDequeue(Queue<string> queue, out string message)
        {
            lock (_queueLock)
            {
                return queue.TryDequeue(out message);
            }
        }

        public void ProcessMessage(string message)
        {
            if (string.IsNullOrEmpty(message))
                return;

            var websocketEvent = JsonConvert.DeserializeObject<WebsocketEvent>(message);

            // Dispatch is by eventName; handlers of other delegate types are silently skipped.
            if (!string.IsNullOrEmpty(websocketEvent?.eventName) &&
                _eventHandlers.TryGetValue(websocketEvent.eventName, out var handler))
            {
                Logger.Log($"Processing event: {websocketEvent.eventName}");

                // Parameterlose Handler aufrufen
                if (handler is Action emptyHandler)
                {
                    emptyHandler.Invoke();
                }
                // Handler mit Parameter aufrufen
                else if (handler is Action<string> stringHandler)
                {
                    // String handlers get the full raw message and parse their own payload.
                    stringHandler.Invoke(message);
                }
            }
            else
            {
                Logger.LogWarning($"No handler registered for event: {websocketEvent?.eventName}");
            }
        }

        public void RegisterHandler(string eventName, Action handler)
        {
            // First registration wins; a second handler for the same event is ignored without a
            // log, so unregister first to replace it.
            if (!_eventHandlers.ContainsKey(eventName))
            {
                _eventHandlers[eventName] = handler;
                Logger.Log($"Parameterless handler registered for event: {eventName}");
            }
        }


        public void RegisterHandler(string eventName, Action<string> handler)
        {
            if (!_eventHandlers.ContainsKey(eventName))
            {
                _eventHandlers[eventName] = handler;
                Logger.Log($"Handler with parameter registered for event: {eventName}");
            }
        }

        public void UnregisterHandler(string eventName)
        {
            if (_eventHandlers.Remove(eventName))
            {
                Logger.Log($"Handler unregistered for event: {eventName}");
            }
            else
            {
                Logger.LogWarning($"No handler found to unregister for event: {eventName}");
            }
        }

        public void ClearHandlers()
        {
            _eventHandlers.Clear();
            Logger.Log("All handlers cleared.");
        }
    }
}
