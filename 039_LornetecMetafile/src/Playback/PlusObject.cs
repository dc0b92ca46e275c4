namespace Lornetec.Metafile.Playback;

/// <summary>
/// An EMF+ object-table entry.
/// </summary>
internal abstract class PlusObject
{
    /// <summary>
    /// The constructor is protected, so only derived entry types can be created.
    /// </summary>
    protected PlusObject() { }
}
