/*
 * Builds the AMQP settings: the broker URI, the exchange name and the routing keys for compare,
 * low-priority compare, convert, export, delete and viewer-output messages. Environment variables
 * win where they are read (AMQP_* for the URI, COMPARE_API_AMQP_EXCHANGE for the exchange);
 * otherwise each value comes from the ConfigLoader through Get. All values but the URI have a
 * default. The parameterless constructor leaves every value unset.
 */
using System;
using Lornetec.Config;
using Lornetec.Utilities.NetStandard.Extensions;
using Newtonsoft.Json;

namespace Lornetec.CompareMessaging
{
    public class AmqpConfig : ConfigSection
    {
        public AmqpConfig(ConfigLoader cl)
        {
            uri = AmqpUri(cl);
            // An empty COMPARE_API_AMQP_EXCHANGE counts as unset, so the configured exchange or
            // "lornetec.compare-api" is used instead.
            compareApiExchange = Environment
                                     .GetEnvironmentVariable("COMPARE_API_AMQP_EXCHANGE")?.NullIfEmpty()
                                 ?? Get(cl, nameof(compareApiExchange), "lornetec.compare-api");

            compareLowPriorityRoutingKey =
                Get(cl, nameof(compareLowPriorityRoutingKey), "compare-low-priority");

            exportRoutingKey = Get(cl, nameof(exportRoutingKey), "export-comparison");

            deleteComparisonRoutingKey = Get(cl, nameof(deleteComparisonRoutingKey), "delete-comparison");

            compareRoutingKey = Get(cl, nameof(compareRoutingKey), "compare");

            convertRoutingKey = Get(cl, nameof(convertRoutingKey), "convert");

            prepareViewerOutputsRoutingKey = Get(cl, nameof(prepareViewerOutputsRoutingKey), "prepare-viewer-outputs");

            // Only this constructor sets the flag; an instance from the parameterless constructor
            // keeps false.
            UseLowPriorityMessagesConsumer = true;
        }

        private string AmqpUri(ConfigLoader c)
        {
            string host = Environment.GetEnvironmentVariable("AMQP_HOST");
            if (!string.IsNullOrEmpty(host))
            {
                string user = Environment.GetEnvironmentVariable("AMQP_USER");
                string pass = Environment.GetEnvironmentVariable("AMQP_PASSWORD");
                string port = Environment.GetEnvironmentVariable("AMQP_PORT");
                string tls = Environment.GetEnvironmentVariable("AMQP_TLS");
                // Only "true", in any letter case, selects amqps; any other value, such as "1",
                // gives amqp.
                string connStr = !string.IsNullOrEmpty(tls) && tls.Equals("true", StringComparison.OrdinalIgnoreCase)
                    ? "amqps"
                    : "amqp";
                // Credentials are escaped so that ':' or '@' inside them cannot split the URI. A
                // password given without a user is dropped.
                string userData = !string.IsNullOrEmpty(user)
                    ? (!string.IsNullOrEmpty(pass)
                        ? Uri.EscapeDataString(user) + ":" + Uri.EscapeDataString(pass) + "@"
                        : Uri.EscapeDataString(user) + "@")
                    : "";
                // The port is appended as given; without it the URI leaves the port to the
                // scheme's default.
                string portStr = !string.IsNullOrEmpty(port) ? ":" + port : "";
                return connStr + "://" + userData + host + portStr;
            }

            // Unlike the other settings, this fallback passes no default.
            return Get(c, nameof(uri));
        }

        public AmqpConfig()
        {
        }

        protected override string Label => "amqp";

        public string uri { get; set; }

        public string compareApiExchange { get; set; }

        public string compareLowPriorityRoutingKey { get; set; }

        public string exportRoutingKey { get; set; }

        public string deleteComparisonRoutingKey { get; set; }

        public string compareRoutingKey { get; set; }

        public string convertRoutingKey { get; set; }

        public string prepareViewerOutputsRoutingKey { get; set; }
        /// <summary>
        /// Kept out of Newtonsoft JSON serialization of the section.
        /// </summary>
        [JsonIgnore]
        public bool UseLowPriorityMessagesConsumer { get; set; }
    }
}
