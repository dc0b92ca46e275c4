using System.Diagnostics;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.Activation
{
    public static class ActivationHelper
    {
        public static void OpenOrderWebpage(string url)
        {
            // Exceptions from building the URL or starting the process do not reach the caller.
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = AddHttpsSchemeIfNotExist(url),
                    UseShellExecute = true
                });
            }
            catch
            {
            }
        }

        private static string AddHttpsSchemeIfNotExist(string url)
        {
            const string newUrlScheme = "https://";
            return url.StartsWithMatchingCase(newUrlScheme) ? url : newUrlScheme + url;
        }
    }
}
