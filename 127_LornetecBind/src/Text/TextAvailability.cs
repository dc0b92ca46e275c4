namespace Lornetec.Bind.Text;

/// <summary>Whether a slot's content can be worked to its text layer, as of now.</summary>
public abstract record TextAvailability {
    /// <summary>Extraction has finished, or the slot's text layer was resolved without it (a raster slot: no text will ever exist).</summary>
    public sealed record Ready : TextAvailability;

    /// <summary>Not cached yet; the state resolves and <c>Changed</c> fires when it has.</summary>
    public sealed record Preparing : TextAvailability;

    /// <summary>Preparation ran and could not produce a text layer (the reason is a reason key, not a rendered message).</summary>
    public sealed record Failed(string ReasonKey) : TextAvailability;
}
