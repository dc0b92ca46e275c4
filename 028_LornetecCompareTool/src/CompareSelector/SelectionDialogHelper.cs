/*
 * Formats the add-count label for a culture: it uses the culture's resource string if found, else
 * the default resource, and inserts count with that culture's number formatting.
 */
using System.Globalization;

using CompareSelectorStrings = Lornetec.Culture.CompareSelector;

namespace Lornetec.CompareTool.CompareSelector;

internal static class SelectionDialogHelper
{
    internal static string FormatAddCount(int count, CultureInfo culture)
    {
        string template = CompareSelectorStrings.ResourceManager.GetString(
            nameof(CompareSelectorStrings.FilesFilter_SubmitAddCount), culture)
                          ?? CompareSelectorStrings.FilesFilter_SubmitAddCount;
        return string.Format(culture, template, count);
    }
}
