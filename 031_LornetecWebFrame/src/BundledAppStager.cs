/*
 * Runs a script through the caller's callback that tells the page's bundledAppManager to stage the
 * named app, and logs any failure to the browser console.
 */
using System;

namespace Lornetec.WebFrame;

public static class BundledAppStager
{
    public static void Stage(string appName, Action<string> executeScript)
    {
        var js =
            $@"
    try {{
        window['bundledAppManager'].stage('{appName}');
    }} catch (e) {{
        console['err'+'or'](e);
        console['err'+'or']('Bundle staging failed. Check if local dev server is running or if bundle assets are corrupted.');
    }}";
        executeScript(js);
    }
}
