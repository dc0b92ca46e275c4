/*
 * Uploads a log as raw bytes in an HTTP POST to the configured base URL plus a path carrying the
 * escaped product id. The JSON reply is parsed into a dictionary, and values whose text reads as
 * an int or bool are converted. The reply's "id" is then returned as an int. Transport failures,
 * an "error" key in the reply and a reply with no id are each logged and raised as
 * LicenseValidationException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Lornetec.Json;
using log4net;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.ExceptionHandling
{
    public class LogFilesSender : ILogFilesSender
    {
        private readonly LogConfig _logConfig;
        private static readonly ILog Log = LogManager.GetLogger(typeof(LogFilesSender));

        public LogFilesSender(LogConfig logConfig)
        {
            _logConfig = logConfig;
        }

        public int SendLogFile(byte[] log, string contentType)
        {
            var productInfo = ProductInfoProvider.ProductInfo;
            // The product id is escaped so spaces or '&' cannot break the query string; activation
            // is sent as the literal text null.
            var apiPath = "v2/send_log_binary" +
                          "?product=" + Uri.EscapeDataString(productInfo.ProductId) +
                          "&activation=null";

            IDictionary<string, object> response;
            try
            {
                response = sendBytes(apiPath, log, contentType);
            }
            catch (WebException ex)
            {
                Log.ErrorFormat("Error in SendLog CallAPI: got: {0}, {1}. ({2})", ex.Response, ex.Status, ex);
                throw new LicenseValidationException("Log could not be sent. Failed to contact server.");
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Error in SendLog CallAPI: got: {0}", ex);
                throw new LicenseValidationException("Log could not be sent. Failed to contact server.");
            }

            // A server-reported error wins even when the reply also holds an id.
            if (response.ContainsKey("error"))
            {
                Log.ErrorFormat("Error in SendLog: {0}", response["error"]);
                throw new LicenseValidationException($"Log could not be sent. Error: {response["error"]}");
            }

            // The cast works because ConvertDictionary has already turned the value into an int,
            // e.g. a value whose text is "42" becomes int 42.
            if (response.TryGetValue("id", out var id))
                return (int)id;

            // Reached when the reply has neither id nor error, so the lookup leaves error null and
            // the message carries no detail.
            response.TryGetValue("error", out var error);
            Log.ErrorFormat("Error in SendLog: {0}", error);
            throw new LicenseValidationException($"Log could not be sent. Error: {error}");
        }

        private IDictionary<string, object> sendBytes(string endPoint, byte[] content, string contentType)
        {
            // The URI is built by plain string concatenation, so the base must end with '/' and
            // the path must not start with one.
            WebRequest request = WebRequest.Create(new Uri(_logConfig.ActivationEndpoint + endPoint));
            request.Method = "POST";
            request.ContentType = contentType;
            // The length and headers have to be set before GetRequestStream opens the body stream.
            request.ContentLength = content.Length;
            Log.InfoFormat("Requesting {0}", request.RequestUri);

            using (var dataStream = request.GetRequestStream())
            {
                dataStream.Write(content, 0, content.Length);
                // The body is closed before GetResponse so the request is complete when it is
                // sent; the using block disposes the stream again afterwards.
                dataStream.Close();

                using (WebResponse response = request.GetResponse())
                {
                    Stream responseStream = response.GetResponseStream();
                    if (responseStream == null)
                    {
                        Log.Error("responseStream was null!");
                        throw new WebException("responseStream was null!");
                    }

                    var responseString = (responseStream).ReadFully();
                    var responseJson = responseString.FromJson<IDictionary<string, object>>();
                    return ConvertDictionary(responseJson);
                }
            }
        }

        /// <summary>
        /// Rewrites the dictionary in place and returns the same instance; a null input comes back
        /// as null. Each value is tried as an int first, then as a bool: "7" becomes 7, "False"
        /// becomes false, while "7.5" or "abc" stay as they were.
        /// </summary>
        public static IDictionary<string, object> ConvertDictionary(IDictionary<string, object> dict)
        {
            if (dict == null) return null;

            // The keys are copied first because assigning dict[key] while enumerating Keys would
            // invalidate the enumerator.
            foreach (var key in dict.Keys.ToList())
            {
                if (int.TryParse(nullSafeToString(dict, key), out var intResult))
                    dict[key] = intResult;
                else if (bool.TryParse(nullSafeToString(dict, key), out var boolResult))
                    dict[key] = boolResult;
            }

            return dict;
        }

        /// <summary>
        /// Null values become an empty string, which neither TryParse accepts, so they stay null.
        /// </summary>
        private static string nullSafeToString(IDictionary<string, object> dict, string key)
        {
            return dict[key]?.ToString() ?? string.Empty;
        }
    }
}
