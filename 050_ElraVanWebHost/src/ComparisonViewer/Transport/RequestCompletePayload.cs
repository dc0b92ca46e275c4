using System.Collections.Generic;

namespace ElraVan.WebHost.ComparisonViewer.Transport
{
    /// <summary>
    /// Reply that completes an earlier request, matched by RequestId.
    /// </summary>
    public class RequestCompletePayload
    {
        string requestId;
        List<object> data;

        /// <summary>
        /// The ID of the request this payload completes.
        /// </summary>
        public string RequestId
        {
            get { return requestId; }
            set { requestId = value; }
        }

        /// <summary>
        /// The results of the request.
        /// </summary>
        public List<object> Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// Data starts as an empty list, so a request that completes with no results still sends an
        /// empty list rather than null.
        /// </summary>
        public RequestCompletePayload()
        {
            requestId = "";
            data = new List<object>();
        }
    }
}
