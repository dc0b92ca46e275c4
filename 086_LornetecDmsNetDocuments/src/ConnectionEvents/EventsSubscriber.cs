/*
 * Tracks the wrapped COM object's offline state by subscribing to its connection-mode event in the
 * constructor, caching the reported flag for GetOfflineMode, and passing a two-line text
 * description to the base class's data-changed notification.
 */
using System;
using Lornetec.Dms.NetDocuments.NdItems;
using NetDocuments.Client.COM;
using NetDocuments.Client.COM.Interfaces;

namespace ConnectionEvents
{
    /// <summary>
    /// The events subscriber class.
    /// </summary>
    /// <inheritdoc cref="EventsSubscriberBase" />
    internal class EventsSubscriber : EventsSubscriberBase
    {
        /// <summary>
        /// Stays false until the first mode-change event arrives, so GetOfflineMode reports online
        /// before then.
        /// </summary>
        private bool isInOfflineMode;

        public EventsSubscriber(object comObject)
        {
            // The event is bound through dynamic, so an object without this event fails at
            // runtime, not at compile time.
            this.comObject = comObject;
            ((dynamic)comObject).ConnectionModeChangedEvent +=
                new Action<object, IConnectionModeChangedEventArg>(
                    OnConnectionModeChanged
                );
        }

        public bool GetOfflineMode()
        {
            return isInOfflineMode;
        }

        private void OnConnectionModeChanged(
            object sender,
            IConnectionModeChangedEventArg e
        )
        {
            // Set before raising the notification, so listeners that call GetOfflineMode already
            // see the new value.
            isInOfflineMode = e.IsInOfflineMode;

            var eventDetailsBuilder = new System.Text.StringBuilder();
            eventDetailsBuilder.AppendLine("ConnectionModeChangedEvent");
            eventDetailsBuilder.AppendLine(
                $"Is in offline mode? - {e.IsInOfflineMode}"
            );
            this.RaiseEventAreaDataChanged(eventDetailsBuilder.ToString());
        }
    }
}
