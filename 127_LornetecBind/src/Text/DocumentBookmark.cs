namespace Lornetec.Bind.Text;

/// <summary>
/// <para>One outline entry, its depth folded away from the value.</para>
/// </summary>
public sealed record DocumentBookmark(
    /// <summary>
    /// <para>The entry's title.</para>
    /// </summary>
    string Title,
    /// <summary>
    /// <para>The page the entry points at.</para>
    /// </summary>
    int Page);
