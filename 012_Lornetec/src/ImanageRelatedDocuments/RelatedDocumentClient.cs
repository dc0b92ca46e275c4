/*
 * Links one iManage document to another through the REST API. AddRelatedDocument first reads the
 * signed-in user's customer id from the session's /api endpoint. It then posts the comment and
 * client id to that document's related-documents collection under the customer and library. Any
 * exception from either request or from JSON parsing is logged and reported as false, so callers
 * only ever get a success flag.
 */
using System;
using System.Reflection;
using iManage.Work.Tools.Host;
using log4net;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace ImanageRelatedDocuments
{
    internal class RelatedDocumentClient : WRequesterBase2
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public RelatedDocumentClient(IWHostSession2 requester) : base(requester)
        {
        }

        public bool AddRelatedDocument(string id, string library, string comment, string clientId = "")
        {
            try
            {
                var customerIdResolved = GetCustomerId();
                // GetCustomerId returns null when the id is missing or blank, so no post is
                // attempted without a customer id.
                if (string.IsNullOrEmpty(customerIdResolved))
                {
                    return false;
                }
                return AddReference(library, id, comment, customerIdResolved, clientId);
            }
            catch (Exception e)
            {
                Log.Error("Error: " + e.Message, e);
                return false;
            }
        }

        private string GetCustomerId()
        {
            string _server_url = $"{Requester.Session.Url}/api";
            string response = "";
            Requester.GetRequest(_server_url, ref response);

            var jsObject = JObject.Parse(response);

            // The null-conditional chain gives null instead of throwing when data, user or
            // customer_id is absent from the response.
            var customerId = jsObject["data"]?["user"]?["customer_id"]?.ToString();

            if (!string.IsNullOrWhiteSpace(customerId))
            {
                return customerId;
            }
            else
            {
                return null;
            }
        }

        private bool AddReference(string library, string id, string comment, string customerId, string clientId = "")
        {
            string uri = $"{Requester.Session.RestBaseUri}/customers/{customerId}/libraries/{library}/documents/{id}/related-documents";
            var obj = new
            {
                client_id = clientId,
                comment = comment
            };

            string response = "";
            // The response text is not read here, so true means only that the post returned
            // without throwing.
            Requester.PostRequest(uri, JsonConvert.SerializeObject(obj), ref response);
            return true;
        }
    }
}
