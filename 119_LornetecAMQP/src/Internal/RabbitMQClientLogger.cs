/*
 * Forwards events from the RabbitMQ client's event source into log4net. The constructor subscribes
 * at Informational level with keyword mask 1, and each event is written to log4net at a level
 * mapped from its EventLevel. Dispose unsubscribes before disposing the listener.
 */
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;
using RabbitMQ.Client.Logging;

namespace Lornetec.AMQP.Internal
{
    /// <summary>
    /// Raw traffic logging is not added because it was too verbose for our taste, but it could be easily added.
    /// </summary>
    internal sealed class RabbitMQClientLogger : EventListener
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(RabbitMQClientLogger));

        public RabbitMQClientLogger()
        {
            EnableEvents(RabbitMqClientEventSource.Log, EventLevel.Informational, (EventKeywords)1L);
        }

        protected override void OnEventWritten(EventWrittenEventArgs eventData)
        {
            // Each payload item is logged separately, so an event carrying two payload values
            // yields two log lines at the same level.
            foreach (object o in eventData.Payload!.AssertNotNull())
            {
                string message;
                // Dictionary payloads are formatted as exception details; any other payload item
                // is printed with its string form.
                IDictionary<string, object>? exceptionDetailProperties = o as IDictionary<string, object>;
                if (exceptionDetailProperties != null)
                    message = $"RabbitMQ client logged exception: {new RabbitMqExceptionDetail(exceptionDetailProperties)}";
                else
                    message = $"RabbitMQ client logged message: {o}";

                switch (eventData.Level)
                {
                    case EventLevel.LogAlways:
                    case EventLevel.Informational:
                        Logger.Info(message);
                        break;
                    
                    case EventLevel.Warning:
                        Logger.Warn(message);
                        break;

                    case EventLevel.Error:
                    case EventLevel.Critical:
                        Logger.Error(message);
                        break;
                    
                    case EventLevel.Verbose:
                        Logger.Debug(message);
                        break;

                    // Catches level values outside the named ones and logs them as warnings
                    // together with the raw level.
                    default:
                        Logger.Warn($"RabbitMQ client logged with unknown level '{eventData.Level}':\n{message}");
                        break;
                }
            }
        }

        public override void Dispose()
        {
            // Events are disabled first, so no further callbacks arrive while the listener is
            // being disposed.
            DisableEvents(RabbitMqClientEventSource.Log);
            base.Dispose();
        }
    }
}
