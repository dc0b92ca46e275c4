// ReSharper disable once CheckNamespace
namespace Lornetec.CompareTool.ComparisonDisplay.SaveFileFromViewerDialog;

/// <summary>
/// Empty marker sent through the messenger so the view model can close the window without holding a
/// reference to it.
/// </summary>
public class CloseSaveFileFromViewerWindowMessage
{
}
