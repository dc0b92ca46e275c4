using System.Text.Json;

using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Config;

using Microsoft.AspNetCore.Mvc;

namespace Lornetec.HttpListener.CompareTool.Controllers;

[Route("")]
[ApiController]
public class ImanageController(IImanageEndpointProvider endpointProvider) : ControllerBase
{
    [HttpGet]
    public IActionResult Index()
    {
        string imanageBaseUrlWithTrailingSlash = AddTrailingSlashToString(endpointProvider.GetActiveServerUrl());
        // The lookup key is the slash-terminated form of the URL, not the configured value as it
        // stands.
        string tenantHint = ImanageTenantHints.ForEndpointKey(endpointProvider, imanageBaseUrlWithTrailingSlash);
        string urlSchemeScript = BuildUrlSchemeScript(imanageBaseUrlWithTrailingSlash, tenantHint);
        return Content(urlSchemeScript, "text/html");
    }

    private static string AddTrailingSlashToString(string? input)
    {
        // Null or empty input comes back unchanged, so the script src becomes the relative path
        // "js/imanageApi.js".
        if (string.IsNullOrEmpty(input))
        {
            return input!;
        }

        // The comparison uses the current culture, not an ordinal one.
        if (!input.EndsWith("/", StringComparison.CurrentCulture))
        {
            return input + "/";
        }
        return input;
    }

    private static string BuildUrlSchemeScript(string imanageBaseUrl, string tenantHint)
    {
        // JSON-encode so a quote/backslash/newline in the tenant hint can't break out of the
        // <script> literal (a '}))();' fragment here would otherwise execute as page JS).
        string tenantHintJson = JsonSerializer.Serialize(tenantHint ?? string.Empty);
        // In this interpolated verbatim string, doubled quotes become single quotes and doubled
        // braces become literal JavaScript braces. Only imanageBaseUrl and tenantHintJson are
        // substituted. A null hint is serialized as "", which is falsy in the script, so no "@"
        // suffix is added.
        return
    $@"<html>

<head>
    <script src=""{imanageBaseUrl}js/imanageApi.js""></script>
</head>

<body>
    <script type=""text/javascript"">
        const tenantHint = {tenantHintJson};

        function getModeParam(command) {{
            switch (command) {{
                case ""versions"":
                    return ""all"";
                case ""latest"":
                    return ""latest"";
                default:
                    return """";
            }}
        }}

        window.addEventListener(""load"", function () {{
            imanage.ready().then(function (context) {{
                function getParamsForItem(item) {{
                    const targetDoc = item[""target""];
                    if (targetDoc) {{
                        return getParamsForItem(targetDoc);
                    }}

                    var id = item[""id""];
                    var normalizedName = item[""name""].replace(/:/g, ""_"");
                    var name = encodeURIComponent(normalizedName);

                    var param = ""imanage:"" + name + "":"" + id;

                    if (tenantHint) {{
                        param += ""@"" + tenantHint;
                    }}

                    return param;
                }}

                function buildFilesParams(items) {{
                    return items.map(function (item) {{
                        return ""&files="" + getParamsForItem(item);
                    }}).join("""");
                }}

                var urlSearchParams = (new URL(window.location.href)).searchParams;
                var command = urlSearchParams.get(""command"");
                var multiFile = !command || command === ""compare"";
                var instantRunParam = urlSearchParams.has(""run"") ? ""&run=true"" : """";

                if (!context.selectedItems || context.selectedItems.length === 0) {{
                    return;
                }}

                if (command === ""1click"") {{
                    // 2+ selections go as files= so Desktop seats them by version number, not selection
                    // order. One selection (v3 package only; v4 offers 1-Click on exactly 2) stays
                    // old= and Desktop expands it to its versions.
                    if (context.selectedItems.length > 1) {{
                        var filesParams = buildFilesParams(context.selectedItems);

                        var url = ""lornetec://oneclick?source=imanage"" + filesParams + ""&run=true"";
                        window.location.href = url;
                    }} else {{
                        var oldParams = getParamsForItem(context.selectedItems[0]);

                        var url = ""lornetec://oneclick?source=imanage&old="" + oldParams + ""&run=true"";
                        window.location.href = url;
                    }}
                }} else if (multiFile) {{
                    if (context.selectedItems.length > 2) {{
                        var filesParams = buildFilesParams(context.selectedItems);

                        var url = ""lornetec://compare?source=imanage"" + filesParams + instantRunParam;
                        window.location.href = url;
                    }} else {{
                        var oldParams = getParamsForItem(context.selectedItems[0]);
                        var newParams = context.selectedItems.length > 1
                            ? ""&files="" + getParamsForItem(context.selectedItems[1])
                            : """";

                        var url = ""lornetec://compare?source=imanage&files="" + oldParams + newParams + instantRunParam;
                        window.location.href = url;
                    }}
                }} else if (command === ""latest"" && context.selectedItems.length > 1) {{
                    var filesParams = buildFilesParams(context.selectedItems);

                    var url = ""lornetec://compareversions?source=imanage"" + filesParams + ""&mode="" + getModeParam(command) + instantRunParam;
                    window.location.href = url;
                }} else {{
                    var oldParams = getParamsForItem(context.selectedItems[0]);
                    var url = ""lornetec://compareversions?source=imanage&file="" + oldParams + ""&mode="" + getModeParam(command) + instantRunParam;
                    window.location.href = url;
                }}
            }});
        }});
    </script>
</body>

</html>";
    }
}
