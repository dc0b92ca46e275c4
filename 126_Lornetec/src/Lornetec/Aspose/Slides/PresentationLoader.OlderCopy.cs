using Aspose.Slides;
using Aspose.Slides.Export;
using Lornetec.Utilities.NetStandard.Files;
using System.IO;

namespace Lornetec.Aspose.Slides;

/// <summary>
/// After reviewing Aspose.Slides docs and chat, it seemed reasonable that
///     since they do note Presentation instances are not thread safe,
///     that too extends to its methods for loading/saving/etc.  Because we
///     don't know specifically which ones are not thread safe, which would
///     give what we really ideally want, we're marking all file operations as
///     locking.
/// </summary>
public static class PresentationLoader
{
    /// <summary>
    /// One lock shared by every load and save, so only one file operation runs at a time across the
    /// whole process.
    /// </summary>
    private static readonly object _lock = new object();

    public static Presentation ThreadSafeLoad(FilePath path)
    {
        // Only the construction is locked; the returned Presentation is not guarded afterwards.
        lock (_lock)
        {
            return new Presentation(path);
        }
    }

    public static Presentation ThreadSafeLoad(FilePath path, LoadOptions loadOptions)
    {
        lock (_lock)
        {
            return new Presentation(path, loadOptions);
        }
    }

    public static Presentation ThreadSafeLoad(Stream stream, LoadOptions loadOptions)
    {
        lock (_lock)
        {
            return new Presentation(stream, loadOptions);
        }
    }

    public static void ThreadSafeSave(Presentation presentation, string path, SaveFormat format)
    {
        lock (_lock)
        {
            // Saves are serialized with loads too, so a long PDF export holds off every other load
            // and save until it finishes.
            presentation.Save(path, format);
        }
    }

    public static void ThreadSafeSave(
        Presentation presentation, string path, SaveFormat format, ISaveOptions options)
    {
        lock (_lock)
        {
            presentation.Save(path, format, options);
        }
    }

    public static void ThreadSafeSave(
        Presentation presentation, Stream stream, SaveFormat format, ISaveOptions options)
    {
        lock (_lock)
        {
            presentation.Save(stream, format, options);
        }
    }
}
