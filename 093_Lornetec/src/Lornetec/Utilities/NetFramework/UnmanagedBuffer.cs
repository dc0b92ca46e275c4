/*
 * A typed view over an UnmanagedAllocation sized for Length elements of T. ToArray creates a
 * managed array of Length elements and compares typeof(T) against seven primitive types to choose
 * a helper. Each helper holds DisposeLock, checks that the byte size matches the array, and copies
 * with Marshal.Copy. Any other struct type ends in an assertion and a NotImplementedException.
 */
using Lornetec.Utilities.NetStandard.Diagnostics;
using JetBrains.Annotations;
using System;
using System.Runtime.InteropServices;

namespace Lornetec.Utilities.NetFramework
{
    [UsedImplicitly]
    public class UnmanagedBuffer<T> : UnmanagedAllocation where T : struct
    {
        private readonly int                           _length;
        private static readonly Type[]                 SupportedTypes;

        public int Length => _length;

        /// <summary>
        /// Allocates room for <paramref name="length"/> elements, Length × element size bytes.
        /// </summary>
        public UnmanagedBuffer(int length) : base(length * Marshal.SizeOf<T>())
        {
            // Length keeps the element count, while Bytes keeps the byte count passed to the base.
            // For 10 ints, Length is 10 and Bytes is 10 × 4 = 40.
            _length = length;
        }

        public T[] ToArray()
        {
            var arr = new T[Length];
            // The cast goes through Object because the compiler cannot convert T[] straight to
            // byte[]. The preceding typeof check makes sure the cast succeeds at run time.
            if (typeof(T) == typeof(byte)) ToManagedByteArray((byte[])(Object)arr);
            else if (typeof(T) == typeof(char)) ToManagedCharArray((char[])(Object)arr);
            else if (typeof(T) == typeof(int)) ToManagedIntArray((int[])(Object)arr);
            else if (typeof(T) == typeof(short)) ToManagedShortArray((short[])(Object)arr);
            else if (typeof(T) == typeof(long)) ToManagedLongArray((long[])(Object)arr);
            else if (typeof(T) == typeof(float)) ToManagedFloatArray((float[])(Object)arr);
            else if (typeof(T) == typeof(double)) ToManagedDoubleArray((double[])(Object)arr);
            else
            {
                // Struct types outside the seven handled ones, such as bool or a user-defined
                // struct, end up here.
                Assert.That(false, $"{nameof(UnmanagedBuffer<T>)}<T>.{nameof(ToArray)}() hasn't been implemented for this type yet!");
                throw new NotImplementedException();
            }
            return arr;
        }

        private void ToManagedByteArray(byte[] managedArray)
        {
            // DisposeLock is held from the size check through the copy. Handle throws
            // ObjectDisposedException if the buffer has already been disposed.
            lock (DisposeLock)
            {
                // Bytes was computed as Length × Marshal.SizeOf<byte>(), so with the array from
                // ToArray this compares Length × 1 with Length.
                if (Bytes != managedArray.Length)
                {
                    throw new ArgumentException("Length of managed array doesn't match the size of the unmanaged buffer.", nameof(managedArray));
                }
                // Marshal.Copy counts elements, not bytes, which is why this and every other
                // helper passes managedArray.Length.
                Marshal.Copy(Handle, managedArray, 0, managedArray.Length);
            }
        }

        private void ToManagedCharArray(char[] managedArray)
        {
            lock (DisposeLock)
            {
                if (Bytes != managedArray.Length * sizeof(char))
                {
                    throw new ArgumentException("Length of managed array doesn't match the size of the unmanaged buffer.", nameof(managedArray));
                }
                Marshal.Copy(Handle, managedArray, 0, managedArray.Length);
            }
        }

        private void ToManagedIntArray(int[] managedArray)
        {
            lock (DisposeLock)
            {
                // Worked case: Length 10 gives Bytes 40, and 10 × sizeof(int) is also 40, so the
                // check passes. An array of any other length throws ArgumentException.
                if (Bytes != managedArray.Length * sizeof(int))
                {
                    throw new ArgumentException("Length of managed array doesn't match the size of the unmanaged buffer.", nameof(managedArray));
                }
                Marshal.Copy(Handle, managedArray, 0, managedArray.Length);
            }
        }

        private void ToManagedShortArray(short[] managedArray)
        {
            lock (DisposeLock)
            {
                // sizeof(short) is 2, so 5 shorts need Bytes of 10.
                if (Bytes != managedArray.Length * sizeof(short))
                {
                    throw new ArgumentException("Length of managed array doesn't match the size of the unmanaged buffer.", nameof(managedArray));
                }
                Marshal.Copy(Handle, managedArray, 0, managedArray.Length);
            }
        }

        private void ToManagedLongArray(long[] managedArray)
        {
            lock (DisposeLock)
            {
                if (Bytes != managedArray.Length * sizeof(long))
                {
                    throw new ArgumentException("Length of managed array doesn't match the size of the unmanaged buffer.", nameof(managedArray));
                }
                Marshal.Copy(Handle, managedArray, 0, managedArray.Length);
            }
        }

        private void ToManagedFloatArray(float[] managedArray)
        {
            lock (DisposeLock)
            {
                if (Bytes != managedArray.Length * sizeof(float))
                {
                    throw new ArgumentException("Length of managed array doesn't match the size of the unmanaged buffer.", nameof(managedArray));
                }
                Marshal.Copy(Handle, managedArray, 0, managedArray.Length);
            }
        }

        private void ToManagedDoubleArray(double[] managedArray)
        {
            lock (DisposeLock)
            {
                // sizeof(double) is 8, so 3 doubles need Bytes of 24.
                if (Bytes != managedArray.Length * sizeof(double))
                {
                    throw new ArgumentException("Length of managed array doesn't match the size of the unmanaged buffer.", nameof(managedArray));
                }
                Marshal.Copy(Handle, managedArray, 0, managedArray.Length);
            }
        }

        static UnmanagedBuffer()
        {
            // Lists the same seven types that ToArray handles, in a single static array shared by
            // each closed UnmanagedBuffer<T> type.
            SupportedTypes = new[]
            {
                typeof(byte), typeof(char),
                typeof(int), typeof(short), typeof(long),
                typeof(float), typeof(double)
            };
        }
    }
}
