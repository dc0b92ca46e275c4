using Lornetec.Dms.Imanage.Config;
using log4net;
using Microsoft.AspNetCore.Mvc;

namespace Lornetec.HttpListener.Sweeper.Controllers
{
    [Route("imanage")]
    [ApiController]
    public class ImanageController : ControllerBase
    {
        private readonly IImanageEndpointProvider _endpointProvider;

        public ImanageController(IImanageEndpointProvider endpointProvider)
        {
            _endpointProvider = endpointProvider;
        }

        [HttpGet]
        public IActionResult Index()
        {
            var serverUrl = ServerUrl(_endpointProvider.GetActiveServerUrl());
            var contents = LandingPageHtml(serverUrl);
            return Content(contents, "text/html");
        }

        /// <summary>
        /// Adds a trailing slash so appending "js/imanageApi.js" gives a valid path; a null or
        /// empty URL is returned as it is.
        /// </summary>
        private static string ServerUrl(string serverUrl)
        {
            if (string.IsNullOrEmpty(serverUrl))
                return serverUrl;
            return serverUrl.EndsWith("/") ? serverUrl : serverUrl + "/";
        }

        /// <summary>
        /// Braces inside the interpolated string are doubled so C# does not read the script's
        /// braces as placeholders.
        /// </summary>
        private static string LandingPageHtml(string serverUrl)
        {
            return $@"<html>

<head>
    <script src=""{serverUrl}js/imanageApi.js""></script>
</head>

<body>
    <script type=""text/javascript"">
        window.addEventListener(""load"", function () {{
            imanage.ready().then(function (context) {{
                function getParamsForItem(item) {{
                    const targetDoc = item[""target""];
                    if (targetDoc) {{
                        return getParamsForItem(targetDoc);
                    }}

                    return encodeURIComponent(item[""id""]);
                }}

                if (!context.selectedItems || context.selectedItems.length === 0) {{
                    return;
                }}

                var files = """";
                for (var i = 0; i < context.selectedItems.length; i++) {{
                    files += ""&files="" + getParamsForItem(context.selectedItems[i]);
                }}

                var url = ""zalderex://clean?source=imanage"" + files;
                window.location.href = url;
            }});
        }});
    </script>
</body>

</html>";
        }
    }
}
