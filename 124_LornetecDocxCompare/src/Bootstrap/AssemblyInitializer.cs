/*
 * Holds an empty static Initialize method and a private static flag.
 */
namespace Lornetec.Docx.Compare.Bootstrap
{
    #pragma warning disable
    internal class AssemblyInitializer
    {
        internal static void Initialize()
        {
        }

        private static bool initialized;
    }
}
