/*
 * Serves one HTML page on GET that loads a script from the active server URL, waits for its ready
 * promise, and redirects the browser to a custom-scheme URL built from the selected items and the
 * page's query string. The server URL is normalized to end in a slash before it is spliced into
 * the script's src attribute.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Lornetec.Dms.Imanage.Config;

#nullable enable
namespace Lornetec.HttpListener.HttpListener
{
    public class ImanageController : ApiController
    {
        private readonly IImanageEndpointProvider _endpointProvider;


        public ImanageController(IImanageEndpointProvider endpointProvider)
        {
            _endpointProvider = endpointProvider;
        }


        [HttpGet]
        public HttpResponseMessage Index()
        {
            // The server URL is read from the provider on each request rather than stored in the
            // controller.
            string response = CreateDocAdminHtml(AddTrailingSlash(_endpointProvider.GetActiveServerUrl()));
            return new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(response, Encoding.UTF8, @"text/html")
            };
        }

        private static string AddTrailingSlash(string url)
        {
            // Null or empty is returned unchanged, which leaves the script src as the bare
            // relative path js/imanageApi.js.
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }

            if (url.EndsWith(@"/", StringComparison.CurrentCulture))
            {
                return url;
            }

            return url + @"/";
        }

        /// <summary>
        /// command=1click always adds run=true and passes a second selection as new; no command or
        /// compare builds a compare URL, with a second selection as another files value; any other
        /// command builds a compareversions URL whose mode is all for versions, latest for latest,
        /// else empty. An item follows its target link recursively, has colons in its name replaced
        /// with underscores and is URL-encoded, so name a:b with id 7 gives a_b:7 after the prefix.
        /// A run query parameter adds run=true.
        /// </summary>
        private static string CreateDocAdminHtml(string docAdminUrl) => @"<html>

<head>
    <script src=""" + docAdminUrl + @"js/imanageApi.js""></script>
</head>

<body>
    <script type=""text/javascript"">
        function getModeParam(command) {
            switch (command) {
                case 'versions':
                    return 'all';
                case 'latest':
                    return 'latest';
                default:
                    return '';
            }
        }

        function getParamsForItem(item) {
            const targetDoc = item['target'];
            if (targetDoc) {
                return getParamsForItem(targetDoc);
            }

            let id = item['id'];
            const normalizedName = item['name'].replace(/:/g, '_');
            const name = encodeURIComponent(normalizedName);
            let param = 'imanage:' + name + ':' + id;

            return param;
        }

        window.addEventListener('load', function () {
            imanage.ready().then(function (context) {
                var urlSearchParams = (new URL(window.location.href)).searchParams;
                var command = urlSearchParams.get('command');
                var multiFile = !command || command == 'compare';
                var oldParams = getParamsForItem(context.selectedItems[0]);
                var instantRunParam = urlSearchParams.has('run') ? '&run=true' : '';

                if (command == ""1click"") {
                    var newParams = context.selectedItems.length > 1 ? '&new=' + getParamsForItem(context.selectedItems[1]) : '';
                    window.location.href = 'lornetec://oneclick?source=imanage&old=' + oldParams + newParams + '&run=true';
                } else if (multiFile) {
                    var newParams = context.selectedItems.length > 1 ? '&files=' + getParamsForItem(context.selectedItems[1]) : '';
                    window.location.href = 'lornetec://compare?source=imanage&files=' + oldParams + newParams + instantRunParam;
                } else {
                    window.location.href = 'lornetec://compareversions?source=imanage&file=' + oldParams + '&mode=' + getModeParam(command) + instantRunParam;
                }
            });
        });
    </script>
</body>

</html>";
    }
}
