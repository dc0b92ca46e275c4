/*
 * Declares a static Initialize method with an empty body and a private static initialized flag.
 */
#pragma warning disable IDE1006 // Naming Styles

namespace StartupHooks
{
    internal class InitializationHook
    {
        private static bool initialized;
        internal static void Initialize()
        {
        }
    }
}

#pragma warning restore IDE1006 // Naming Styles
