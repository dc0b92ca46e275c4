/*
 * Two-valued choice between Change and Both, with Change as the default zero.
 */
namespace Lornetec.CompareTool.Viewer
{
    public enum ViewerChangesType
    {
        Change,
        Both
    }
}
