using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Utilities.NetStandard
{
    /// <summary>
    /// File and encoding helpers. I/O failures (<see cref="IOException"/>, <see cref="UnauthorizedAccessException"/>)
    /// are rethrown as <see cref="LornetecIoException"/> with the original as inner exception.
    /// </summary>
    public static class IoTools
    {
        /// <summary>UTF-8 without byte order mark that replaces invalid bytes instead of throwing.</summary>
        public static readonly Encoding Utf8NoBomLenient = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: false);

        /// <summary>Runs <paramref name="action"/>, turning I/O failures into <see cref="LornetecIoException"/>.</summary>
        public static T Do<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new LornetecIoException(e);
            }
        }

        private static async Task DoAsync(Func<Task> action)
        {
            try
            {
                await action().ConfigureAwait(false);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new LornetecIoException(e);
            }
        }

        public static void WriteAllBytes(string path, byte[] bytes)
        {
            Do(() =>
            {
                File.WriteAllBytes(path, bytes);
                return true;
            });
        }

        public static Task WriteAllBytesAsync(string path, byte[] bytes, CancellationToken? cancellationToken = null)
        {
            return DoAsync(() => File.WriteAllBytesAsync(path, bytes, cancellationToken ?? CancellationToken.None));
        }

        public static byte[] ReadAllBytes(string path)
        {
            return Do(() => File.ReadAllBytes(path));
        }

        /// <summary>Writes <paramref name="text"/> as UTF-8 without byte order mark.</summary>
        public static void WriteAllText(string path, string text)
        {
            Do(() =>
            {
                File.WriteAllText(path, text, Utf8NoBomLenient);
                return true;
            });
        }

        /// <summary>Creates (or overwrites) the file for writing.</summary>
        public static FileStream OpenWrite(string path, int bufferSize, FileOptions options)
        {
            return Do(() => new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize, options));
        }

        /// <summary>Shows the folder in the platform's file browser.</summary>
        public static void OpenFolder(string path)
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }

        public static byte[] ToUtf8Bytes(string text)
        {
            return Utf8NoBomLenient.GetBytes(text);
        }

        public static string FromUtf8Bytes(byte[] bytes)
        {
            return Utf8NoBomLenient.GetString(bytes);
        }

        public static string GetAsciiString(byte[] bytes, int index, int count)
        {
            return Encoding.ASCII.GetString(bytes, index, count);
        }
    }
}
