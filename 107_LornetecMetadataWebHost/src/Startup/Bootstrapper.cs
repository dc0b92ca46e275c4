/*
 * Provides the static Initialize entry point that MetadataTransport's constructor calls.
 */
using System;

namespace Startup
{
    internal class Bootstrapper
    {
        private static Boolean initialized = false;

        internal static void Initialize()
        {
        }
    }
}
