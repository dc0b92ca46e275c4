/*
 * Owns one block of unmanaged memory from the COM task allocator. The constructor allocates the
 * requested byte count and throws if the pointer comes back zero. PerformDispose frees the block
 * and zeroes the handle. Handle throws once Disposed is set, so derived classes cannot reach the
 * freed block through it.
 */
using JetBrains.Annotations;
using System;
using System.Runtime.InteropServices;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Disposable;

namespace Lornetec.Utilities.NetFramework
{
    [UsedImplicitly]
    public class UnmanagedAllocation : DisposableBase
    {
        private nint _handle;
        private readonly int         _bytes;

        public IntPtr Handle
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException(
                        nameof(UnmanagedAllocation),
                        $"This {nameof(UnmanagedAllocation)} has been disposed."
                    );
                }
                return _handle;
            }
        }

        public int Bytes => _bytes;

        protected UnmanagedAllocation(int bytes)
        {
            _bytes = bytes;
            
            _handle = Marshal.AllocCoTaskMem(bytes);
            if (_handle == IntPtr.Zero)
            {
                throw new InvalidOperationException(
                    $"{nameof(UnmanagedBuffer<byte>)}: got null pointer back."
                );
            }
        }

        protected override void PerformDispose(bool disposing)
        {
            if (!disposing)
            {
                // Getting here with disposing false means Dispose was never called. The assertion
                // flags this, but the memory is still freed below.
                Assert.That(false, $"We're Disposing an {nameof(UnmanagedAllocation)} from the finalizer. This should never be happening! (We should have disposed it ourselves.)");
            }
            Marshal.FreeCoTaskMem(_handle);
            _handle = IntPtr.Zero;
        }
    }
}
