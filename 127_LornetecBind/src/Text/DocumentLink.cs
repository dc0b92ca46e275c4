namespace Lornetec.Bind.Text;

/// <summary>
/// <para>One goto link, its source pinned to the page it rests on.</para>
/// </summary>
public readonly record struct DocumentLink(
    /// <summary>
    /// <para>The page the annotation is drawn on.</para>
    /// </summary>
    int Page,
    /// <summary>
    /// <para>The page the link takes it to.</para>
    /// </summary>
    int Target);
