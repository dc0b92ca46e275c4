/*
 * Print or export targets: left, right, combined or single document.
 */
namespace Lornetec.CompareTool.Viewer
{
    public enum ViewerPrintExportType
    {
        Left,
        Right,
        Combined,
        SingleDoc
    }
}
