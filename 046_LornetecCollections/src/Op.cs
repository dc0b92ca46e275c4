/*
 * Operation kinds; each Operation subclass passes its own kind to the base constructor.
 */
using JetBrains.Annotations;

namespace Lornetec.Collections
{
    [PublicAPI]
    public enum Op
    {
        DelIns,
        Eq,
        Move
    }
}
