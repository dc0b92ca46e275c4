using iManage.Work.Tools.Host;
using log4net;
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Imanage.Endpoints;

internal class RelatedDocumentEndpoint : WRequesterBase2
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
    
    public RelatedDocumentEndpoint(IWHostSession2 session) : base(session)
    {
    }

    /// <summary>
    /// Links two documents in a library. Returns false on any exception or when no customer ID is
    /// found, and never throws.
    /// </summary>
    public bool SetRelatedDocument(string currentDocumentId, string lib,string otherDocumentId, string comment = "")
    {
        try
        {
            var customerid = GetCustomerId();
            if (string.IsNullOrEmpty(customerid))
            {
                return false;
            }
                
            return CreateDocumentRelation(lib, currentDocumentId, otherDocumentId, customerid, comment);
        }
        catch (Exception error)
        {
            Log.Error($"Error: {error.Message}", error);
        }

        return false;
    }

    private string GetCustomerId()
    {
        var url = Requester.Session.Url + "/api";
            
        var responseBody = "";
        // The status code is ignored; a body that is not JSON makes Parse throw, and the caller's
        // catch turns that into false.
        Requester.GetRequest(url, ref responseBody);
            
        var jsonBody = JObject.Parse(responseBody);

        // The customer ID sits under data.user.customer_id; an empty or whitespace value counts as
        // missing.
        var customerId = jsonBody["data"]?["user"]?["customer_id"]?.ToString();
        if (!string.IsNullOrWhiteSpace(customerId))
        {
            return customerId;
        }

        return null;
    }
    
    private bool CreateDocumentRelation(string libraryId, string docId, string relatedDocId, string customerId, string comment = "")
    {
        // Unlike the other endpoints, this URL is absolute and scoped by customer.
        var url = $"{Requester.Session.RestBaseUri}/customers/{customerId}/libraries/{libraryId}/documents/{docId}/related-documents";
        
        var data = new
        {
            Comment = comment,
            RelatedDocumentId = relatedDocId
        };
        
        var responseBody = "";
        Requester.PostRequest(url, JsonConvert.SerializeObject(data), ref responseBody);

        // Returns true whatever the post's result code.
        return true;
    }
}
