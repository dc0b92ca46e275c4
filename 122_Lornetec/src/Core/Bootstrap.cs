/*
 * Declares an internal Bootstrap class whose static Initialize method has an empty body and does
 * nothing.
 */
namespace Core
{
    internal class Bootstrap
    {
        private static bool initialized;

        internal static void Initialize() { }

    }
}
