/*
 * Wraps the qpdf C library so managed code can open, build, edit and save PDF documents through
 * integer object handles tied to an HQPDFData. Each public wrapper makes one native call and then
 * runs CheckError, so a failure recorded by qpdf surfaces as an exception right after the call
 * that caused it. A document comes from CreateEmpty or ReadMemory, which return a handle the
 * caller owns; object handles are only meaningful with the document they came from, and disposing
 * the HQPDFData frees the document and, for read documents, the native copy of the input. Strings
 * go out as NUL-terminated UTF-8 and come back through Utf8, LastString or an explicit length.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Lornetec.PDF.Qpdf;

/// <summary>
/// P/Invoke bindings for the qpdf C API (qpdf-c.h), with the small managed wrappers the object
/// classes call. Every wrapper checks qpdf's error state after the native call and turns a pending
/// error into a <see cref="QPdfException"/>.
/// </summary>
internal static class API
{
    private const string Lib = nameof(NativeDllManager.DllName);

    /// <summary>
    /// A static constructor runs before the first use of any static member of API, so
    /// NativeDllManager.Initialize has run before any P/Invoke here is first called.
    /// </summary>
    static API()
    {
        NativeDllManager.Initialize();
    }

    /// <summary>
    /// Owns a <c>qpdf_data</c>; releasing it frees the document and every object handle made from it.
    /// </summary>
    internal sealed class HQPDFData : SafeHandle
    {
        /// <summary>
        /// Starts with a zero handle and ownsHandle true; the marshaller fills in the pointer when
        /// qpdf_init returns one, which needs this parameterless constructor, and ReleaseHandle
        /// then runs on Dispose or finalisation.
        /// </summary>
        public HQPDFData() : base(IntPtr.Zero, true)
        {
        }

        /// <summary>
        /// Native copy of the input PDF that qpdf reads from; freed after the document.
        /// </summary>
        internal IntPtr Buffer;

        /// <summary>
        /// A zero pointer counts as invalid, so a handle that never received a document is never
        /// passed to qpdf_cleanup.
        /// </summary>
        public override bool IsInvalid => handle == IntPtr.Zero;

        /// <summary>
        /// Order matters here: the document is cleaned up first because qpdf reads from Buffer, and
        /// only then is Buffer freed.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            // qpdf_cleanup takes the pointer by reference, so a local copy is passed rather than
            // the protected handle field.
            var h = handle;
            qpdf_cleanup(ref h);
            if (Buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(Buffer);
                // Zeroing Buffer keeps a second release from freeing the same block twice.
                Buffer = IntPtr.Zero;
            }
            // Always reports success; no failure from cleanup is detected here.
            return true;
        }
    }

    /// <summary>
    /// Members take implicit values from 0 upward, so their order must match qpdf's C enum exactly;
    /// inserting or reordering a member would shift every type code read back from
    /// qpdf_oh_get_type_code.
    /// </summary>
    internal enum qpdf_object_type_e
    {
        ot_uninitialized,
        ot_reserved,
        ot_null,
        ot_boolean,
        ot_integer,
        ot_real,
        ot_string,
        ot_name,
        ot_array,
        ot_dictionary,
        ot_stream,
        ot_operator,
        ot_inlineimage,
        ot_unresolved,
        ot_destroyed,
        ot_reference,
    }

    /// <summary>
    /// Passed straight to qpdf_oh_get_stream_data; as with the other enums, the values depend on
    /// member order matching the native header.
    /// </summary>
    internal enum qpdf_stream_decode_level_e
    {
        qpdf_dl_none = 0,
        qpdf_dl_generalized,
        qpdf_dl_specialized,
        qpdf_dl_all,
    }

    /// <summary>
    /// Only password and unsupported are told apart by CheckError; the remaining codes exist so the
    /// numbering stays aligned.
    /// </summary>
    private enum qpdf_error_code_e
    {
        qpdf_e_success = 0,
        qpdf_e_internal,
        qpdf_e_system,
        qpdf_e_unsupported,
        qpdf_e_password,
        qpdf_e_damaged_pdf,
        qpdf_e_pages,
        qpdf_e_object,
        qpdf_e_json,
        qpdf_e_linearization,
    }

    private enum qpdf_object_stream_e
    {
        qpdf_o_disable = 0,
        qpdf_o_preserve,
        qpdf_o_generate,
    }

    /// <summary>
    /// Save only ever uses full and none; low is here to keep the native numbering.
    /// </summary>
    private enum qpdf_r3_print_e
    {
        qpdf_r3p_full = 0,
        qpdf_r3p_low,
        qpdf_r3p_none,
    }

    #region Native

    /// <summary>
    /// Every import uses the C calling convention; HQPDFData parameters are marshalled from the
    /// SafeHandle, and int results of object functions are qpdf object handles.
    /// </summary>
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr qpdf_get_qpdf_version();

    /// <summary>
    /// The marshaller wraps the returned pointer in a new HQPDFData, giving it ownership of the
    /// document.
    /// </summary>
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern HQPDFData qpdf_init();

    /// <summary>
    /// Takes a raw IntPtr by reference rather than HQPDFData because it is called from
    /// ReleaseHandle while the SafeHandle itself is being released.
    /// </summary>
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern void qpdf_cleanup(ref IntPtr qpdf);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern void qpdf_silence_errors(HQPDFData qpdf);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern void qpdf_set_suppress_warnings(HQPDFData qpdf, int value);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_has_error(HQPDFData qpdf);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr qpdf_get_error(HQPDFData qpdf);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_more_warnings(HQPDFData qpdf);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr qpdf_next_warning(HQPDFData qpdf);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr qpdf_get_error_full_text(HQPDFData qpdf, IntPtr e);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern qpdf_error_code_e qpdf_get_error_code(HQPDFData qpdf, IntPtr e);

    /// <summary>
    /// Description and password are NUL-terminated UTF-8 arrays from Utf8Z, and a null password
    /// array goes to the native side as a null pointer; the PDF bytes are passed as an unmanaged
    /// pointer so their address stays fixed for as long as qpdf keeps it.
    /// </summary>
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_read_memory(HQPDFData qpdf, byte[] description, IntPtr buffer, ulong size, byte[]? password);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_empty_pdf(HQPDFData qpdf);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_init_write_memory(HQPDFData qpdf);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern UIntPtr qpdf_get_buffer_length(HQPDFData qpdf);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr qpdf_get_buffer(HQPDFData qpdf);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern void qpdf_set_object_stream_mode(HQPDFData qpdf, qpdf_object_stream_e mode);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern void qpdf_set_preserve_encryption(HQPDFData qpdf, int value);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern void qpdf_set_linearization(HQPDFData qpdf, int value);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern void qpdf_set_r6_encryption_parameters2(
        HQPDFData qpdf, byte[] userPassword, byte[] ownerPassword,
        int allowAccessibility, int allowExtract, int allowAssemble, int allowAnnotateAndForm,
        int allowFormFilling, int allowModifyOther, qpdf_r3_print_e print, int encryptMetadata);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_write(HQPDFData qpdf);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_get_root(HQPDFData qpdf);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_get_trailer(HQPDFData qpdf);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_get_object_by_id(HQPDFData qpdf, int objid, int generation);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_make_indirect_object(HQPDFData qpdf, int oh);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_oh_is_indirect(HQPDFData qpdf, int oh);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern qpdf_object_type_e qpdf_oh_get_type_code(HQPDFData qpdf, int oh);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_oh_get_value_as_int(HQPDFData qpdf, int oh, out int value);

    /// <summary>
    /// The real number comes back as a pointer to its text and a size_t length, not as a double.
    /// </summary>
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_oh_get_value_as_real(HQPDFData qpdf, int oh, out IntPtr value, out UIntPtr length);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr qpdf_oh_get_name(HQPDFData qpdf, int oh);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr qpdf_oh_get_binary_utf8_value(HQPDFData qpdf, int oh, out UIntPtr length);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_oh_get_array_n_items(HQPDFData qpdf, int oh);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_oh_get_array_item(HQPDFData qpdf, int oh, int n);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern void qpdf_oh_begin_dict_key_iter(HQPDFData qpdf, int dict);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_oh_dict_more_keys(HQPDFData qpdf);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr qpdf_oh_dict_next_key(HQPDFData qpdf);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_oh_has_key(HQPDFData qpdf, int oh, byte[] key);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_oh_get_key(HQPDFData qpdf, int oh, byte[] key);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_oh_new_null(HQPDFData qpdf);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_oh_new_integer(HQPDFData qpdf, long value);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_oh_new_real_from_string(HQPDFData qpdf, byte[] value);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_oh_new_name(HQPDFData qpdf, byte[] name);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_oh_new_binary_unicode_string(HQPDFData qpdf, byte[] utf8, UIntPtr length);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_oh_new_binary_string(HQPDFData qpdf, byte[] str, UIntPtr length);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_oh_new_array(HQPDFData qpdf);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_oh_new_dictionary(HQPDFData qpdf);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_oh_new_stream(HQPDFData qpdf);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern void qpdf_oh_set_array_item(HQPDFData qpdf, int oh, int at, int item);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern void qpdf_oh_insert_item(HQPDFData qpdf, int oh, int at, int item);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern void qpdf_oh_append_item(HQPDFData qpdf, int oh, int item);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern void qpdf_oh_erase_item(HQPDFData qpdf, int oh, int at);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern void qpdf_oh_replace_key(HQPDFData qpdf, int oh, byte[] key, int item);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern void qpdf_oh_remove_key(HQPDFData qpdf, int oh, byte[] key);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_oh_get_dict(HQPDFData qpdf, int oh);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_oh_get_object_id(HQPDFData qpdf, int oh);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_oh_get_generation(HQPDFData qpdf, int oh);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr qpdf_oh_unparse(HQPDFData qpdf, int oh);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr qpdf_oh_unparse_resolved(HQPDFData qpdf, int oh);

    /// <summary>
    /// Gives the length of the string most recently returned by qpdf for this document, which
    /// LastString relies on.
    /// </summary>
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_get_last_string_length(HQPDFData qpdf);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_oh_get_stream_data(
        HQPDFData qpdf, int oh, qpdf_stream_decode_level_e decodeLevel, out int filtered, out IntPtr bufp, out UIntPtr len);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern void qpdf_oh_replace_stream_data(
        HQPDFData qpdf, int oh, byte[] buf, UIntPtr len, int filter, int decodeParms);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_get_num_pages(HQPDFData qpdf);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_get_page_n(HQPDFData qpdf, UIntPtr n);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int qpdf_add_page(HQPDFData qpdf, HQPDFData newpageQpdf, int newpage, int first);

    #endregion Native

    #region Errors and strings

    /// <summary>
    /// The array is one byte longer than the encoded text and that last byte is left at zero as the
    /// C terminator; for example "/Type" encodes to 5 bytes, so a 6-byte array is returned with
    /// bytes[5] == 0.
    /// </summary>
    private static byte[] Utf8Z(string value)
    {
        var bytes = new byte[Encoding.UTF8.GetByteCount(value) + 1];
        Encoding.UTF8.GetBytes(value, 0, value.Length, bytes, 0);
        return bytes;
    }

    /// <summary>
    /// A null pointer becomes an empty string; otherwise the text is read up to the first NUL byte.
    /// </summary>
    private static string Utf8(IntPtr ptr) => ptr == IntPtr.Zero ? string.Empty : Marshal.PtrToStringUTF8(ptr) ?? string.Empty;

    /// <summary>
    /// Turns a pending qpdf error into the matching exception: a wrong password and an unsupported
    /// feature get their own types, everything else is an internal error.
    /// </summary>
    private static void CheckError(HQPDFData qpdf)
    {
        // Zero means no error is pending, so the common path costs one native call.
        if (qpdf_has_error(qpdf) == 0)
            return;

        var error = qpdf_get_error(qpdf);
        var text = Utf8(qpdf_get_error_full_text(qpdf, error));
        // A wrong password and an unsupported feature map to their own exception types; damaged
        // files, page, object, JSON, linearization and system errors all become QPdfInternalError
        // with qpdf's full error text.
        throw qpdf_get_error_code(qpdf, error) switch
        {
            qpdf_error_code_e.qpdf_e_password => new QPdfPasswordException(text),
            qpdf_error_code_e.qpdf_e_unsupported => new QPdfUnsupportedException(text),
            _ => new QPdfInternalError(text),
        };
    }

    /// <summary>
    /// Because C# evaluates arguments before the call, the native call passed as result has already
    /// run when CheckError looks at the error state; this lets each one-line wrapper call, check
    /// and return in order.
    /// </summary>
    private static T Checked<T>(HQPDFData qpdf, T result)
    {
        CheckError(qpdf);
        return result;
    }

    #endregion Errors and strings

    #region Documents

    public static string GetLibraryVersion() => Utf8(qpdf_get_qpdf_version());

    /// <summary>
    /// Each new document is created silenced and with warnings suppressed before any read or build
    /// step, so nothing is written to the console by the library.
    /// </summary>
    private static HQPDFData Init()
    {
        var qpdf = qpdf_init();
        // Errors are reported through CheckError rather than printed to stderr by the library.
        qpdf_silence_errors(qpdf);
        // Suppressing output does not stop ReadMemory from fetching queued warnings through
        // qpdf_more_warnings.
        qpdf_set_suppress_warnings(qpdf, 1);
        return qpdf;
    }

    /// <summary>
    /// The caller owns and must dispose the returned handle; on failure the handle is disposed here
    /// before the exception propagates.
    /// </summary>
    public static HQPDFData CreateEmpty()
    {
        var qpdf = Init();
        try
        {
            qpdf_empty_pdf(qpdf);
            CheckError(qpdf);
            return qpdf;
        }
        catch
        {
            qpdf.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Reads a whole PDF held in memory. qpdf keeps a pointer to the buffer rather than a copy, so
    /// the bytes are copied to native memory owned by the returned handle and freed with it.
    /// </summary>
    public static HQPDFData ReadMemory(byte[] data, string description, string? password, Action<string>? warning)
    {
        var qpdf = Init();
        try
        {
            // The block is at least one byte so an empty input still gets a real allocation, while
            // qpdf is told the true size of zero; it is stored on the handle before copying so any
            // later failure frees it through Dispose.
            qpdf.Buffer = Marshal.AllocHGlobal(Math.Max(data.Length, 1));
            Marshal.Copy(data, 0, qpdf.Buffer, data.Length);
            // The size comes from LongLength, so it matches the copied byte count even for large
            // inputs.
            qpdf_read_memory(qpdf, Utf8Z(description), qpdf.Buffer, (ulong)data.LongLength,
                             password == null ? null : Utf8Z(password));
            CheckError(qpdf);

            // Warnings are drained only when a callback is given, and only after a read that
            // raised no error; each is turned into text with the same full-text call used for
            // errors.
            while (warning != null && qpdf_more_warnings(qpdf) != 0)
            {
                var w = qpdf_next_warning(qpdf);
                warning(Utf8(qpdf_get_error_full_text(qpdf, w)));
            }

            return qpdf;
        }
        catch
        {
            // Disposing here frees both the half-read document and the native input copy.
            qpdf.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Keeps existing callers working with linearization off.
    /// </summary>
    public static void Save(HQPDFData qpdf, Stream dest, bool compress, QpdfSaveEncryption? encryption)
        => Save(qpdf, dest, compress, encryption, false);

    /// <summary>
    /// Writes the document to memory with the chosen options and copies the result to the stream.
    /// </summary>
    public static void Save(HQPDFData qpdf, Stream dest, bool compress, QpdfSaveEncryption? encryption, bool linearize)
    {
        // Must come before the option setters, since those configure the writer this call sets up;
        // a failure here stops the save before any option is applied.
        qpdf_init_write_memory(qpdf);
        CheckError(qpdf);

        // Compression means generating object streams; when false they are disabled outright
        // rather than preserved from the input.
        qpdf_set_object_stream_mode(qpdf, compress ? qpdf_object_stream_e.qpdf_o_generate : qpdf_object_stream_e.qpdf_o_disable);
        qpdf_set_linearization(qpdf, linearize ? 1 : 0);

        switch (encryption)
        {
            // No encryption choice behaves exactly like Preserve, keeping whatever encryption the
            // input had.
            case null:
            case QpdfSaveEncryption.Preserve:
                qpdf_set_preserve_encryption(qpdf, 1);
                break;
            case QpdfSaveEncryption.Decrypt:
                qpdf_set_preserve_encryption(qpdf, 0);
                break;
            case QpdfSaveEncryption.SetPassword password:
                // Missing permissions mean QpdfPermissions.All; accessibility is always granted,
                // Annotate drives both annotation and form filling, Modify drives both assembly
                // and other changes, and printing is full or none, never low resolution.
                var permissions = password.Permissions ?? QpdfPermissions.All;
                qpdf_set_r6_encryption_parameters2(
                    qpdf, Utf8Z(password.UserPassword ?? string.Empty), Utf8Z(password.OwnerPassword ?? string.Empty),
                    allowAccessibility: 1,
                    allowExtract: permissions.Copy ? 1 : 0,
                    allowAssemble: permissions.Modify ? 1 : 0,
                    allowAnnotateAndForm: permissions.Annotate ? 1 : 0,
                    allowFormFilling: permissions.Annotate ? 1 : 0,
                    allowModifyOther: permissions.Modify ? 1 : 0,
                    print: permissions.Print ? qpdf_r3_print_e.qpdf_r3p_full : qpdf_r3_print_e.qpdf_r3p_none,
                    encryptMetadata: 1);
                break;
        }
        // One check covers all the option calls above, which have no return value of their own.
        CheckError(qpdf);

        qpdf_write(qpdf);
        CheckError(qpdf);

        // The checked cast throws OverflowException if the written PDF exceeds int.MaxValue bytes,
        // since a managed array is used to hold it.
        var length = checked((int)qpdf_get_buffer_length(qpdf).ToUInt64());
        var buffer = new byte[length];
        // An empty result skips the native copy, but the stream is still written to with zero
        // bytes.
        if (length > 0)
            Marshal.Copy(qpdf_get_buffer(qpdf), buffer, 0, length);
        // Writes at the stream's current position and does not flush, seek or close it.
        dest.Write(buffer, 0, buffer.Length);
    }

    public static int QPDF_Get_Root(HQPDFData qpdf) => Checked(qpdf, qpdf_get_root(qpdf));

    public static int QPDF_Get_Trailer(HQPDFData qpdf) => Checked(qpdf, qpdf_get_trailer(qpdf));

    public static int QPDF_Get_Object_By_Id(HQPDFData qpdf, int id, int generation)
        => Checked(qpdf, qpdf_get_object_by_id(qpdf, id, generation));

    public static int QPDF_Get_Num_Pages(HQPDFData qpdf) => Checked(qpdf, qpdf_get_num_pages(qpdf));

    /// <summary>
    /// The page index is zero-based and converted to the size_t the native call expects.
    /// </summary>
    public static int QPDF_Get_Page_N(HQPDFData qpdf, int n) => Checked(qpdf, qpdf_get_page_n(qpdf, (UIntPtr)n));

    /// <summary>
    /// Adds a page from <paramref name="sourceQpdf"/> (copied when it is another document) at the
    /// end, or at the front when <paramref name="first"/> is non-zero. Returns qpdf's error code.
    /// </summary>
    public static int QPDF_Add_Page(HQPDFData qpdf, HQPDFData sourceQpdf, int page, int first)
        => Checked(qpdf, qpdf_add_page(qpdf, sourceQpdf, page, first));

    #endregion Documents

    #region Object handles

    /// <summary>
    /// Returns a handle to the new indirect object, which is what should be stored in containers
    /// afterwards.
    /// </summary>
    public static int QPDF_Make_Indirect_Object(HQPDFData qpdf, int oh) => Checked(qpdf, qpdf_make_indirect_object(qpdf, oh));

    /// <summary>
    /// qpdf reports booleans as ints; any non-zero value means true.
    /// </summary>
    public static bool QPDF_OH_Is_Indirect(HQPDFData qpdf, int oh) => Checked(qpdf, qpdf_oh_is_indirect(qpdf, oh)) != 0;

    public static qpdf_object_type_e QPDF_OH_Get_Type_Code(HQPDFData qpdf, int oh) => Checked(qpdf, qpdf_oh_get_type_code(qpdf, oh));

    public static int QPDF_OH_Get_Object_Id(HQPDFData qpdf, int oh) => Checked(qpdf, qpdf_oh_get_object_id(qpdf, oh));

    public static int QPDF_OH_Get_Generation(HQPDFData qpdf, int oh) => Checked(qpdf, qpdf_oh_get_generation(qpdf, oh));

    /// <summary>
    /// The native string is read through LastString before Checked runs, so its length is taken
    /// straight after the unparse call.
    /// </summary>
    public static string QPDF_OH_Unparse(HQPDFData qpdf, int oh) => Checked(qpdf, LastString(qpdf, qpdf_oh_unparse(qpdf, oh)));

    public static string QPDF_OH_Unparse_Resolved(HQPDFData qpdf, int oh) => Checked(qpdf, LastString(qpdf, qpdf_oh_unparse_resolved(qpdf, oh)));

    /// <summary>
    /// The explicit length keeps text with embedded NULs intact; it must run right after the call
    /// that produced ptr, because qpdf only tracks the length of the most recent returned string.
    /// </summary>
    private static string LastString(HQPDFData qpdf, IntPtr ptr)
    {
        if (ptr == IntPtr.Zero) return string.Empty;
        return Marshal.PtrToStringUTF8(ptr, qpdf_get_last_string_length(qpdf)) ?? string.Empty;
    }

    public static int QPDF_OH_New_Null(HQPDFData qpdf) => Checked(qpdf, qpdf_oh_new_null(qpdf));

    public static int QPDF_OH_New_Array(HQPDFData qpdf) => Checked(qpdf, qpdf_oh_new_array(qpdf));

    public static int QPDF_OH_New_Dictionary(HQPDFData qpdf) => Checked(qpdf, qpdf_oh_new_dictionary(qpdf));

    public static int QPDF_OH_New_Stream(HQPDFData qpdf) => Checked(qpdf, qpdf_oh_new_stream(qpdf));

    /// <summary>
    /// The name is passed as a NUL-terminated UTF-8 array.
    /// </summary>
    public static int QPDF_OH_New_Name(HQPDFData qpdf, string name) => Checked(qpdf, qpdf_oh_new_name(qpdf, Utf8Z(name)));

    public static int QPDF_OH_New_Integer(HQPDFData qpdf, long value) => Checked(qpdf, qpdf_oh_new_integer(qpdf, value));

    public static int QPDF_OH_New_Real_From_String(HQPDFData qpdf, string value)
        => Checked(qpdf, qpdf_oh_new_real_from_string(qpdf, Utf8Z(value)));

    /// <summary>
    /// A text string: PDFDocEncoding when every character fits, otherwise UTF-16BE (qpdf decides).
    /// </summary>
    public static int QPDF_OH_New_String(HQPDFData qpdf, string value)
    {
        // The UTF-8 length is passed explicitly, so characters such as NUL inside the text are
        // kept rather than ending the string.
        var utf8 = Encoding.UTF8.GetBytes(value);
        return Checked(qpdf, qpdf_oh_new_binary_unicode_string(qpdf, utf8, (UIntPtr)utf8.Length));
    }

    /// <summary>
    /// The bytes are stored as they are, with no text encoding applied.
    /// </summary>
    public static int QPDF_OH_New_Binary_String(HQPDFData qpdf, byte[] bytes)
        => Checked(qpdf, qpdf_oh_new_binary_string(qpdf, bytes, (UIntPtr)bytes.Length));

    /// <summary>
    /// Returns qpdf's success flag; value is only meaningful when that flag is non-zero.
    /// </summary>
    public static int QPDF_OH_Get_Value_As_Int(HQPDFData qpdf, int oh, out int value)
        => Checked(qpdf, qpdf_oh_get_value_as_int(qpdf, oh, out value));

    /// <summary>
    /// The pointer refers to qpdf-owned text and is handed back unread and unfreed; the size_t
    /// length is widened to ulong for the caller.
    /// </summary>
    public static int QPDF_OH_Get_Value_As_Real(HQPDFData qpdf, int oh, out nint value, out ulong length)
    {
        var ok = qpdf_oh_get_value_as_real(qpdf, oh, out var ptr, out var len);
        CheckError(qpdf);
        value = ptr;
        length = len.ToUInt64();
        return ok;
    }

    public static string QPDF_OH_Get_Name(HQPDFData qpdf, int oh) => Checked(qpdf, Utf8(qpdf_oh_get_name(qpdf, oh)));

    /// <summary>
    /// The string's text as UTF-8 (decoded from PDFDocEncoding or UTF-16), with its exact length,
    /// so strings holding NUL characters survive.
    /// </summary>
    public static string QPDF_OH_Get_Utf8_Value(HQPDFData qpdf, int oh)
    {
        var ptr = qpdf_oh_get_binary_utf8_value(qpdf, oh, out var length);
        CheckError(qpdf);
        // The length is checked against int range before conversion; a null pointer yields an
        // empty string.
        return ptr == IntPtr.Zero ? string.Empty : Marshal.PtrToStringUTF8(ptr, checked((int)length.ToUInt64())) ?? string.Empty;
    }

    public static int QPDF_OH_Get_Array_N_Items(HQPDFData qpdf, int oh) => Checked(qpdf, qpdf_oh_get_array_n_items(qpdf, oh));

    public static int QPDF_OH_Get_Array_Item(HQPDFData qpdf, int oh, int n) => Checked(qpdf, qpdf_oh_get_array_item(qpdf, oh, n));

    /// <summary>
    /// The array mutators return nothing, so each checks the error state explicitly after the call.
    /// </summary>
    public static void QPDF_OH_Set_Array_Item(HQPDFData qpdf, int oh, int at, int item)
    {
        qpdf_oh_set_array_item(qpdf, oh, at, item);
        CheckError(qpdf);
    }

    public static void QPDF_OH_Insert_Item(HQPDFData qpdf, int oh, int at, int item)
    {
        qpdf_oh_insert_item(qpdf, oh, at, item);
        CheckError(qpdf);
    }

    public static void QPDF_OH_Append_Item(HQPDFData qpdf, int oh, int item)
    {
        qpdf_oh_append_item(qpdf, oh, item);
        CheckError(qpdf);
    }

    public static void QPDF_OH_Erase_Item(HQPDFData qpdf, int oh, int at)
    {
        qpdf_oh_erase_item(qpdf, oh, at);
        CheckError(qpdf);
    }

    /// <summary>
    /// The dictionary's keys, each with its leading slash. qpdf's key iterator is per document, so
    /// the whole list is read in one go.
    /// </summary>
    public static IReadOnlyList<string> QPDF_GetKeys(HQPDFData qpdf, int oh)
    {
        // Iteration starts with begin, is checked once, then reads keys until qpdf says there are
        // no more; the final check catches an error raised during iteration.
        var keys = new List<string>();
        qpdf_oh_begin_dict_key_iter(qpdf, oh);
        CheckError(qpdf);
        while (qpdf_oh_dict_more_keys(qpdf) != 0)
        {
            keys.Add(Utf8(qpdf_oh_dict_next_key(qpdf)));
        }
        CheckError(qpdf);
        return keys;
    }

    /// <summary>
    /// The key is expected in the same slash-prefixed form that QPDF_GetKeys returns.
    /// </summary>
    public static bool QPDF_OH_Has_Key(HQPDFData qpdf, int oh, string key) => Checked(qpdf, qpdf_oh_has_key(qpdf, oh, Utf8Z(key))) != 0;

    public static int QPDF_OH_Get_Key(HQPDFData qpdf, int oh, string key) => Checked(qpdf, qpdf_oh_get_key(qpdf, oh, Utf8Z(key)));

    public static void QPDF_OH_Replace_Key(HQPDFData qpdf, int oh, string key, int item)
    {
        qpdf_oh_replace_key(qpdf, oh, Utf8Z(key), item);
        CheckError(qpdf);
    }

    /// <summary>
    /// Stores <paramref name="value"/> under the key as a text string.
    /// </summary>
    public static void QPDF_OH_Replace_Key(HQPDFData qpdf, int oh, string key, string value)
        => QPDF_OH_Replace_Key(qpdf, oh, key, QPDF_OH_New_String(qpdf, value));

    /// <summary>
    /// Removing is done through the same error check as the other mutators.
    /// </summary>
    public static void QPDF_OH_Remove_Key(HQPDFData qpdf, int oh, string key)
    {
        qpdf_oh_remove_key(qpdf, oh, Utf8Z(key));
        CheckError(qpdf);
    }

    /// <summary>
    /// Returns the dictionary handle of a stream object.
    /// </summary>
    public static int QPDF_OH_Get_Dict(HQPDFData qpdf, int oh) => Checked(qpdf, qpdf_oh_get_dict(qpdf, oh));

    #endregion Object handles

    #region Streams

    /// <summary>
    /// Stream data decoded as far as qpdf can (every filter it supports).
    /// </summary>
    public static byte[] QPDF_OH_Get_Stream_Data(HQPDFData qpdf, int oh)
        => QPDF_OH_Get_Stream_Data(qpdf, oh, qpdf_stream_decode_level_e.qpdf_dl_all);

    /// <summary>
    /// The stream data as stored in the file, filters left in place.
    /// </summary>
    public static byte[] QPDF_OH_Get_Raw_Stream_Data(HQPDFData qpdf, int oh)
        => QPDF_OH_Get_Stream_Data(qpdf, oh, qpdf_stream_decode_level_e.qpdf_dl_none);

    /// <summary>
    /// The filtered flag is discarded, so the caller cannot tell whether the requested decode level
    /// was actually reached.
    /// </summary>
    public static byte[] QPDF_OH_Get_Stream_Data(HQPDFData qpdf, int oh, qpdf_stream_decode_level_e level)
    {
        qpdf_oh_get_stream_data(qpdf, oh, level, out _, out var buffer, out var length);
        CheckError(qpdf);
        // A null buffer means there is nothing to copy or free, and an empty array is returned.
        if (buffer == IntPtr.Zero)
            return [];

        try
        {
            // The checked cast throws for data longer than int.MaxValue bytes; the finally block
            // still frees the native buffer in that case.
            var data = new byte[checked((int)length.ToUInt64())];
            Marshal.Copy(buffer, data, 0, data.Length);
            return data;
        }
        finally
        {
            // qpdf allocates the buffer with malloc and leaves freeing it to the caller.
            unsafe { NativeMemory.Free((void*)buffer); }
        }
    }

    /// <summary>
    /// The length is found by fetching and fully decoding the data, so it is the decoded size, not
    /// the stored size, and costs a full decode.
    /// </summary>
    public static ulong QPDF_OH_Get_Stream_Data_Length(HQPDFData qpdf, int oh)
        => (ulong)QPDF_OH_Get_Stream_Data(qpdf, oh).LongLength;

    /// <summary>
    /// Replaces the data with unfiltered bytes: /Filter and /DecodeParms are cleared (null filter
    /// and parameters).
    /// </summary>
    public static void QPDF_OH_Replace_Stream_Data(HQPDFData qpdf, int oh, byte[] data)
    {
        // A single null object is created and used for both the filter and the decode parameters,
        // which is how both end up cleared.
        var none = QPDF_OH_New_Null(qpdf);
        qpdf_oh_replace_stream_data(qpdf, oh, data, (UIntPtr)data.Length, none, none);
        CheckError(qpdf);
    }

    #endregion Streams
}
