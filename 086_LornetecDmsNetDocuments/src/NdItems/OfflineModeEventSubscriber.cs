/*
 * Tracks whether the NetDocuments client is in offline mode by subscribing to the COM object's
 * connection-mode event in the constructor. Each event updates IsOffline and passes a two-line
 * text summary to the base class through RaiseEventAreaDataChanged.
 */
namespace Lornetec.Dms.NetDocuments.NdItems
{
    using global::NetDocuments.Client.COM.Interfaces;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Text;

    [SuppressMessage(
        "StyleCop.CSharp.ReadabilityRules",
        "SA1124:DoNotUseRegions",
        Justification = "Regions help making code more readable")]
    // ReSharper disable once InconsistentNaming
    internal class OfflineModeEventSubscriber : EventsSubscriberBase
    {
        /// <summary>
        /// Stays false until the first connection-mode event arrives, since only that handler sets
        /// it.
        /// </summary>
        public bool IsOffline { get; private set; }

        public OfflineModeEventSubscriber(dynamic comObject)
        {
            this.comObject = comObject;

            // The method group has to be cast to a concrete delegate type because += on a dynamic
            // member cannot infer one.
            comObject.ConnectionModeChangedEvent +=
                (Action<dynamic, IConnectionModeChangedEventArg>)ConnectionModeChangedEvent;
        }

        private void ConnectionModeChangedEvent(
            dynamic sender,
            IConnectionModeChangedEventArg arg)
        {
            // The state is updated before the summary text is built and raised.
            IsOffline = arg.IsInOfflineMode;

            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.AppendLine("ConnectionModeChangedEvent");

            stringBuilder.AppendLine(
                CultureInfo.InvariantCulture,
                $"Is in offline mode? - {arg.IsInOfflineMode}");

            RaiseEventAreaDataChanged(stringBuilder.ToString());
        }
    }
}
