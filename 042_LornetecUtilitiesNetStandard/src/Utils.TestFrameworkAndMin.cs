using System.Reflection;

namespace Lornetec.Utilities.NetStandard
{
    public static partial class Utils
    {
        private static readonly string[] TestFrameworkAssemblyPrefixes =
        {
            "xunit",
            "nunit.framework",
            "Microsoft.VisualStudio.TestPlatform",
            "Microsoft.TestPlatform",
        };

        private static readonly Lazy<bool> RunningUnderTestFramework = new Lazy<bool>(() =>
            AppDomain.CurrentDomain.GetAssemblies().Any(IsTestFrameworkAssembly));

        /// <summary>
        /// True when the process hosts a unit test framework (xunit, NUnit or the VS test platform is
        /// loaded). Checked once; the answer is kept for the life of the process.
        /// </summary>
        public static bool IsTestFramework()
        {
            return RunningUnderTestFramework.Value;
        }

        private static bool IsTestFrameworkAssembly(Assembly assembly)
        {
            var name = assembly.GetName().Name;
            return name != null && TestFrameworkAssemblyPrefixes.Any(prefix => name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The smaller of two optional values; null when either is null (like the lifted operators).</summary>
        public static int? Min(int? a, int? b)
        {
            return a.HasValue && b.HasValue ? Math.Min(a.Value, b.Value) : (int?)null;
        }
    }
}
