
/*
 * Declares an internal marker class with an empty Initialize method.
 */
namespace LibraryMarker
{
    internal class AnonymityMarker
    {
        private static bool Flag;
        internal static void Initialize()
        {
        }
    }
        
    }
