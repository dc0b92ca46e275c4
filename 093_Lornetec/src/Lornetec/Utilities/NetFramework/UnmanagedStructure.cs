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

        /// <summary>
        /// Allocates a block of the struct's marshalled size and copies <paramref name="value"/> into it.
        /// </summary>
        public UnmanagedStructure(T value) : base(System.Runtime.InteropServices.Marshal.SizeOf<T>())
        {
            _value = value;
            System.Runtime.InteropServices.Marshal.StructureToPtr(value, Handle, false);
        }
    }
}
