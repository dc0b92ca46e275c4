using JetBrains.Annotations;

namespace Lornetec.Utilities.NetFramework
{
    /// <summary>
    /// Holds a copy of a struct alongside its own unmanaged block.
    /// </summary>
    [UsedImplicitly]
    public class UnmanagedStructure<T> : UnmanagedAllocation where T : struct
    {
        private readonly T _value;

        public T Value => _value;
    }
}
