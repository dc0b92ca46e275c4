namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// What a file slot shows: nothing yet, a file being loaded, a file, or pasted text.
/// </summary>
public enum FileSelectorViewMode
{
    Initial,
    Load,
    File,
    Text,
    TextBlob,
}
