/*
 * Loads file-type icons as frozen bitmaps from this assembly's packed PNG resources, choosing the
 * image by file extension. The sized getters map each extension to a product-family image with a
 * 16, 32 or 48 suffix, while the GetNewIcon overloads map it to a per-extension image. Both paths
 * share one weak-reference cache, so an icon no longer held anywhere can be collected and is
 * simply reloaded on its next request.
 */
using System.Collections.Concurrent;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.WPF.Extensions
{
    public static class IconExtensions
    {
        /// <summary>
        /// Keys are the extension plus "-16", "-32", "-48" or "-new". Weak references let unused
        /// bitmaps be collected instead of being pinned for the life of the process.
        /// </summary>
        private static readonly ConcurrentDictionary<string, System.WeakReference> _iconCache
            = new ConcurrentDictionary<string, System.WeakReference>();

        /// <summary>
        /// Only used to pick the size suffix in GetIcon; the numeric values play no part.
        /// </summary>
        private enum IconSize
        {
            Small16 = 0,
            Large32 = 1,
            Huge48 = 2
        }

        /// <summary>
        ///     Extracts the file's icon.
        ///
        ///     Downscales to 16px x 16px
        /// </summary>
        public static ImageSource GetSmallIcon16(this string filePath)
            => GetIcon(filePath, IconSize.Small16);

        /// <summary>
        ///     Extracts the file's icon.
        ///
        ///     Downscales to 32px x 32px
        /// </summary>
        public static ImageSource GetLargeIcon32(this string filePath)
            => GetIcon(filePath, IconSize.Large32);

        /// <summary>
        ///     Extracts the icon that would be shown in the type
        ///     column of a file explorer window.
        ///
        ///     Downscales to 16px x 16px
        /// </summary>
        public static ImageSource GetNewIcon(this FileName fileName)
            => GetGenericIcon(fileName);

        /// <summary>
        ///     Extracts the icon that would be shown in the type
        ///     column of a file explorer window.
        ///
        ///     Downscales to 16px x 16px
        /// </summary>
        public static ImageSource GetNewIcon(this string filePath)
            => GetGenericIconFromPath(filePath);

        /// <summary>
        ///     Extracts the file's icon.
        ///
        ///     Downscales to 48px x 48px
        /// </summary>
        public static ImageSource GetHugeIcon48(this string filePath)
            => GetIcon(filePath, IconSize.Huge48);

        private static ImageSource GetIcon(
            this string filePath,
            IconSize iconSize
        )
        {
            // A null extension yields a null icon rather than a default image.
            var @extension = filePath.GetExtension();

            if (@extension is null)
            {
                return null;
            }

            // Huge48 falls to the default arm, so it produces "48".
            var size = iconSize switch
            {
                IconSize.Large32 => "32",
                IconSize.Small16 => "16",
                _ => "48"
            };

            // For example, extension "xlsm" at Small16 gives the key "xlsm-16".
            var cacheKey = @extension + "-" + size;

            if (_iconCache.TryGetValue(cacheKey, out var cachedWeakRef))
            {
                // Target is null once the bitmap has been collected; the code then falls through
                // and loads it again.
                if (cachedWeakRef?.Target is ImageSource cachedIcon) return cachedIcon;
            }

            // String switch arms compare exactly, so the family chosen depends on the casing
            // GetExtension returns; any unlisted extension gets the word image. Tracing "xlsm" at
            // 16 gives "excel16", which becomes "excel16.png" below.
            var resourceName = @extension switch
            {
                "xlsm" or "xls" or "xlsx" or "csv" => "excel" + size,
                "ppt" or "pptm" or "pptx"          => "powerpoint" + size,
                "txt"                              => "txt" + size,
                "pdf"                              => "pdf" + size,
                _                                  => "word" + size
            };
            resourceName += ".png";

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // The pack URI addresses a resource compiled into the Lornetec.WPF assembly, not a
            // file on disk.
            bitmap.UriSource = new System.Uri(
                $"pack://application:,,,/Lornetec.WPF;component/Resources/{resourceName}",
                System.UriKind.RelativeOrAbsolute
            );
            // OnLoad reads the whole image during EndInit, so nothing stays open after loading.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            // Freezing makes the bitmap read-only, which lets one cached instance be shared across
            // threads and bindings.
            bitmap.Freeze();

            // A plain assignment replaces a stale entry whose target was collected.
            _iconCache[cacheKey] = new System.WeakReference(bitmap);

            return bitmap;
        }

        private static ImageSource GetGenericIcon(this FileName fileName)
        {
            // The extension is lowercased here before lookup, unlike the path-based overload,
            // which passes GetExtension's result unchanged.
            return GetGenericIconForExtension(
                fileName.Extension.ToLowerInvariantString()
            );
        }


        private static ImageSource GetGenericIconFromPath(this string filePath)
        {
            var @extension = filePath.GetExtension();
            if (@extension == null)
            {
                return null;
            }

            return GetGenericIconForExtension(
                @extension
            );
        }

        #region FACTORIES_ON_RESOURCES

        private static ImageSource GetGenericIconForExtension(this string extension)
        {
            // The "-new" suffix keeps these per-extension images apart from the sized family
            // images cached by GetIcon.
            var cacheKey = extension + "-new";

            if (_iconCache.TryGetValue(cacheKey, out var cachedWeakRef))
            {
                if (cachedWeakRef?.Target is ImageSource cachedIcon) return cachedIcon;
            }

            var resourceName = GetIconResourceName(extension);

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new System.Uri(
                $"pack://application:,,,/Lornetec.WPF;component/Resources/{resourceName}",
                System.UriKind.RelativeOrAbsolute
            );
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            bitmap.Freeze();

            _iconCache[cacheKey] = new System.WeakReference(bitmap);

            return bitmap;
        }

        /// <summary>
        /// Some extensions share images: "odt" uses docx.png, "md" uses txt.png and "xlsel" uses
        /// xlsx.png. Anything unlisted, including an empty string, falls back to file.png.
        /// </summary>
        public static string GetIconResourceName(string extension)
        {
            return extension switch
            {
                "xlsx"                               => "xlsx.png",
                "xlsm"                               => "xlsm.png",
                "xls"                                => "xls.png",
                "csv"                                => "csv.png",
                "docx" or "odt"                      => "docx.png",
                "docm"                               => "docm.png",
                "doc"                                => "doc.png",
                "pptx"                               => "pptx.png",
                "pptm"                               => "pptm.png",
                "ppt"                                => "ppt.png",
                "pdf"                                => "pdf.png",
                "rtf"                                => "rtf.png",
                "txt" or "md"                        => "txt.png",
                "xlsel"                              => "xlsx.png",
                _                                    => "file.png",
            };
        }
        #endregion
    }
}
