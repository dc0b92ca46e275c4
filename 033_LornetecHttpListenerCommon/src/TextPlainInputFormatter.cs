using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Mvc.Formatters;

namespace Lornetec.HttpListener.Common
{
    /// <summary>
    /// Custom formatter that reads request bodies that contain string value types
    /// either formatted as plain text or not within the request body.
    /// </summary>
    public class TextPlainInputFormatter : InputFormatter
    {
        public TextPlainInputFormatter()
        {
            // Only bodies declared as text/plain reach this formatter.
            SupportedMediaTypes.Add("text/plain");
        }

        public override bool CanRead(InputFormatterContext context)
        {
            // This formatter only applies when the action parameter is a string. Other types fall
            // through to other formatters.
            return context.ModelType == typeof(string);
        }

        public async override Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context)
        {
            var request = context.HttpContext.Request;
            var body = string.Empty;

            // The body is always decoded as UTF-8, whatever charset the request declares.
            using var sr = new StreamReader(request.Body, Encoding.UTF8);

            body = await sr.ReadToEndAsync();

            // An empty body still succeeds and binds as an empty string, never null.
            return await InputFormatterResult.SuccessAsync(body);
        }
    }
}
