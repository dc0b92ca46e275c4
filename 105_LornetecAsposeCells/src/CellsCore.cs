/*
 * Loads workbooks from a path or stream, switching to HTML load options when content is detected
 * as HTML or MHTML. One folder-bounded provider serves linked resources, set both on HTML load
 * options and on the loaded workbook's settings. IsPasswordError classifies exceptions as password
 * failures.
 */
using System.IO;
using Aspose.Cells;
using Lornetec.Docx.Common;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using static Aspose.Cells.FileFormatUtil;

namespace Lornetec.Aspose.Cells;

public static class CellsCore
{
    public static Workbook Load(string path, LoadOptions? options = null)
    {
        // Keeps linked resources within the source file's folder
        var bounds = new FolderStreamProvider(LinkedResourcePolicy.FolderOf(path));

        // Detection runs only when the format is left at Auto; an explicit format skips the HTML
        // branch in With.
        var format = NeedsFormatDetection(options) ? DetectFileFormat(path).LoadFormat : LoadFormat.Auto;
        return Seal(new Workbook(path, With(format, options, bounds)), bounds);
    }

    public static Workbook Load(Stream stream, LoadOptions? options = null)
    {
        // Non-file overload: no folder to bound linked resources to
        var bounds = new FolderStreamProvider(null);

        var format = LoadFormat.Auto;
        if (NeedsFormatDetection(options))
        {
            // Detection reads the stream, so a non-seekable one is buffered into memory to allow
            // rewinding.
            if (!stream.CanSeek)
            {
                var buffered = new MemoryStream();
                stream.CopyTo(buffered);
                buffered.Position = 0;
                stream = buffered;
            }

            // The position is restored so the workbook reads from where detection began.
            var position = stream.Position;
            format = DetectFileFormat(stream).LoadFormat;
            stream.Position = position;
        }

        return Seal(new Workbook(stream, With(format, options, bounds)), bounds);
    }

    private static bool NeedsFormatDetection(LoadOptions? options) =>
        options is null || options.LoadFormat == LoadFormat.Auto;

    private static LoadOptions? With(LoadFormat format, LoadOptions? options, FolderStreamProvider bounds)
    {
        // For detected HTML, fresh options replace the caller's, keeping only Password and
        // InterruptMonitor (null when options is null).
        if (format is LoadFormat.Html or LoadFormat.MHtml)
        {
            var html = new HtmlLoadOptions(format) { StreamProvider = bounds };
            html.Password = options?.Password;
            html.InterruptMonitor = options?.InterruptMonitor;
            return html;
        }

        if (options is HtmlLoadOptions callerHtml)
        {
            callerHtml.StreamProvider = bounds;
            return callerHtml;
        }

        return options;
    }

    private static Workbook Seal(Workbook workbook, FolderStreamProvider bounds)
    {
        workbook.Settings.ResourceProvider = bounds;
        return workbook;
    }

    /// <summary>
    /// IncorrectPassword codes count; other non-null exceptions are judged by message prefix,
    /// case-insensitively; null matches no arm and throws.
    /// </summary>
    public static bool IsPasswordError(Exception exception) =>
        exception switch
        {
            CellsException { Code: ExceptionType.IncorrectPassword } => true,
            { } => exception.Message.StartsWithIgnoringCase("Invalid password")
                || exception.Message.StartsWithIgnoringCase("Please provide password"),
        };

    // Serves linked resources only when they resolve within the source folder and are small regular files
    private sealed class FolderStreamProvider(string? folder) : IStreamProvider
    {
        private const long MaxLinkedResourceBytes = 52428800;

        public void InitStream(StreamProviderOptions options)
        {
            // Skip is set first so every early return and caught exception leaves the resource
            // unloaded.
            options.ResourceLoadingType = ResourceLoadingType.Skip;

            var resolved = LinkedResourcePolicy.Resolve(options.DefaultPath, folder);
            if (resolved is null || !LinkedResourcePolicy.MayLoad(resolved, folder))
            {
                return;
            }

            try
            {
                // An absolute URI such as a file URI becomes its local path; anything else is used
                // as given.
                var local = Uri.TryCreate(resolved, UriKind.Absolute, out var uri) ? uri.LocalPath : resolved;
                var file = new FileInfo(local);

                // Anything but a small regular file is skipped: a FIFO could hang, a device could be unbounded
                if (
                    !file.Exists
                    || (file.Attributes & (FileAttributes.Directory | FileAttributes.Device | FileAttributes.ReparsePoint))
                        != 0
                    || file.Length > MaxLinkedResourceBytes
                )
                {
                    return;
                }

                // The file is read fully into memory, at most 52,428,800 bytes (50 MiB), so no
                // file handle stays open; CloseStream disposes this copy.
                options.Stream = new MemoryStream(File.ReadAllBytes(local));
                options.ResourceLoadingType = ResourceLoadingType.UserProvided;
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
            {
                // Unreadable targets stay skipped
            }
        }

        public void CloseStream(StreamProviderOptions options) => options.Stream?.Dispose();
    }
}
