/*
 * Two-value switch between the OnlineCompare and OfflineCompare highlight modes.
 */
namespace Lornetec.PDF.Compare;

public enum PDFHighlightMode
{
    OnlineCompare,
    OfflineCompare,
}
