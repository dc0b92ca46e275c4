/*
 * Extension helpers that decode bytes as UTF-8 and turn a System.Version into a SemanticVersion.
 */
using System;
using Velopack;

namespace Lornetec.CompareTool.Updater
{
    public static class UpdateHelper
    {
        public static string BytesToString(this byte[] bytes)
        {
            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        public static SemanticVersion ToSemanticVersion(this Version version) => new(version.Major, version.Minor, version.Build, "", "");
    }
}
