/*
 * Empty message broadcast to close the multi-file selection window.
 */
namespace Lornetec.CompareTool.CompareSelector.MultipleFilesInput
{
    public class CloseSelectFromMultipleFilesWindowMessage
    {
    }
}
