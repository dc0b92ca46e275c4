/*
 * Adds a controller extension that wraps one categorized error in the standard error envelope and
 * turns it into an HTTP response with the chosen status code.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Results;
using Newtonsoft.Json;

namespace Lornetec.HttpListener.CompareTool.Models
{
    public static class ApiControllerExtensions
    {
        public static HttpResponseMessage CreateStandardError(
            this ApiController controller,
            HttpStatusCode     statusCode,
            string             category,
            string             message,
            object             details = null)
        {
            var error = new StandardErrorResponse
            {
                Errors = new List<StandardError>
                {
                    new StandardError
                    {
                        Category = category,
                        Message  = message,
                        Details  = details
                    }
                }
            };
            // The request's content negotiation serializes the envelope, whose Errors list holds
            // exactly this one entry; Details stays null when the argument is omitted.
            return controller.Request.CreateResponse(statusCode, error);
        }
    }
}
