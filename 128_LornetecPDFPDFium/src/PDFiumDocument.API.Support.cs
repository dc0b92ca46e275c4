using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Threading;
using log4net;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>Keeps the native library initialised for the life of the process.</summary>
            private static readonly PDFiumLibraryWrapper LibraryWrapper;

            /// <summary>Block-read callback for FPDF_LoadCustomDocument, kept alive while native code holds it.</summary>
            private static readonly FileReadBlockCallback ReadDataCallback;

            /// <summary>Write errors of the streams being saved to, by registered stream pointer.</summary>
            private static readonly ConcurrentDictionary<IntPtr, Exception> _streamWriteExceptionByStreamPtr;

            /// <summary>Block-write callback for the save calls, kept alive while native code holds it.</summary>
            private static readonly FileWriteBlockCallback WriteStreamCallbackDelegate;

            private static ILog DLog => Log;

            private static ILog Logger => Log;

            [DllImport(LibraryName)]
            private static extern void FPDF_InitLibrary();

            [DllImport(LibraryName)]
            private static extern void FPDF_DestroyLibrary();

            [DllImport(LibraryName, EntryPoint = "FPDFPage_CloseAnnot")]
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            private static extern void FPDFPage_CloseAnnot(IntPtr annotation);

            [DllImport(LibraryName, EntryPoint = "FPDFPageObj_GetMatrix", SetLastError = true)]
            private static extern int FPDFFormObj_GetMatrix(HFPDFPageObject formObject, [Out] FPDF_MATRIXF matrix);

            [DllImport(LibraryName, EntryPoint = "FPDFText_GetCharWidth")]
            private static extern uint FPDFText_GetCharWidth(HFPDFTextPage textPage, int charIndex,
                [MarshalAs(UnmanagedType.LPWStr)] string character);

            /// <summary>
            /// Unmanaged memory owned by managed code, for data PDFium reads for as long as a
            /// document is open. Freed once, by whichever of the two free calls comes first.
            /// </summary>
            private sealed class GlobalUnmanagedMemoryAllocation : IDisposable
            {
                private IntPtr location;

                private GlobalUnmanagedMemoryAllocation(IntPtr location)
                {
                    this.location = location;
                }

                public static GlobalUnmanagedMemoryAllocation Allocate(int byteCount)
                {
                    return new GlobalUnmanagedMemoryAllocation(Marshal.AllocHGlobal(byteCount));
                }

                public IntPtr Location => location;

                public void FreeCurrentlyAllocatedMemory()
                {
                    var toFree = Interlocked.Exchange(ref location, IntPtr.Zero);
                    if (toFree != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(toFree);
                    }
                }

                public void Dispose()
                {
                    FreeCurrentlyAllocatedMemory();
                }
            }

            /// <summary>
            /// Actions to run when a native document closes (freeing what PDFium read from), one
            /// per document handle.
            /// </summary>
            private static class DocumentCloseCallbacks
            {
                private static readonly ConcurrentDictionary<IntPtr, Action> callbacks = new ConcurrentDictionary<IntPtr, Action>();

                /// <summary>False when the document already has a close callback.</summary>
                public static bool CollectHandleDisposalCallback(HFPDFDocument document, Action callback)
                {
                    return callbacks.TryAdd(document.DangerousGetHandle(), callback);
                }

                /// <summary>Takes (and forgets) the callback of a closing document; null if it has none.</summary>
                public static Action GetActiveCloseCallback(IntPtr document)
                {
                    return callbacks.TryRemove(document, out var callback) ? callback : null;
                }
            }

            /// <summary>
            /// Streams PDFium reads documents from, pinned by GC handles whose values travel through
            /// native code as the callbacks' parameter.
            /// </summary>
            private static class ActiveInputStreams
            {
                private static readonly ConcurrentDictionary<IntPtr, Stream> streams = new ConcurrentDictionary<IntPtr, Stream>();

                public static GCHandle RegisterActiveInputStream(Stream stream)
                {
                    var handle = GCHandle.Alloc(stream);
                    streams[GCHandle.ToIntPtr(handle)] = stream;
                    return handle;
                }

                /// <summary>The stream registered under the handle value; null for an unknown handle.</summary>
                public static Stream GetActiveConsumerInputStream(IntPtr handle)
                {
                    return streams.TryGetValue(handle, out var stream) ? stream : null;
                }

                /// <summary>Forgets the stream and frees its handle; false if it was not registered.</summary>
                public static bool RemoveFromActiveInputStreamsCacheAndReturnRemovalOutcome(GCHandle handle)
                {
                    var removed = streams.TryRemove(GCHandle.ToIntPtr(handle), out _);
                    if (removed)
                    {
                        handle.Free();
                    }
                    return removed;
                }
            }

            /// <summary>Streams being written by a save, by a pointer-sized key that travels through native code.</summary>
            private static class StreamRegistry
            {
                private static readonly ConcurrentDictionary<IntPtr, Stream> streams = new ConcurrentDictionary<IntPtr, Stream>();
                private static long nextKey;

                public static IntPtr Register(Stream stream)
                {
                    var key = new IntPtr(Interlocked.Increment(ref nextKey));
                    streams[key] = stream;
                    return key;
                }

                public static Stream Get(IntPtr key)
                {
                    return streams.TryGetValue(key, out var stream) ? stream : null;
                }

                public static void Unregister(IntPtr key)
                {
                    streams.TryRemove(key, out _);
                }
            }
        }
    }
}
