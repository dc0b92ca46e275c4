using System.Runtime.InteropServices;
using System.Text;

namespace Lornetec.Utilities
{
    /// <summary>
    /// A string held as its NUL-terminated single-byte (ANSI, code page 1252 where available,
    /// otherwise Latin-1) bytes, ready to be handed to native code.
    /// </summary>
    public sealed class AnsiManagedString
    {
        public AnsiManagedString(string value)
        {
            Value = value;
            var encoding = GetAnsiEncoding();
            var bytes = new byte[encoding.GetByteCount(value) + 1];
            encoding.GetBytes(value, 0, value.Length, bytes, 0);
            Bytes = bytes;
        }

        public string Value { get; }

        /// <summary>
        /// The encoded bytes, including the terminating NUL.
        /// </summary>
        public byte[] Bytes { get; }

        private static Encoding GetAnsiEncoding()
        {
            try
            {
                return Encoding.GetEncoding(1252);
            }
            catch (Exception e) when (e is NotSupportedException or ArgumentException)
            {
                return Encoding.Latin1;
            }
        }
    }

    /// <summary>
    /// A native copy of an <see cref="AnsiManagedString"/>; the memory is freed on dispose.
    /// </summary>
    public sealed class AnsiUnmanagedString : IDisposable
    {
        public AnsiUnmanagedString(AnsiManagedString value)
        {
            UnmanagedHandle = Marshal.AllocHGlobal(value.Bytes.Length);
            Marshal.Copy(value.Bytes, 0, UnmanagedHandle, value.Bytes.Length);
        }

        public IntPtr UnmanagedHandle { get; private set; }

        public void Dispose()
        {
            if (UnmanagedHandle == IntPtr.Zero)
                return;

            Marshal.FreeHGlobal(UnmanagedHandle);
            UnmanagedHandle = IntPtr.Zero;
        }
    }
}
