namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// Spacing/dimension modifier over <see cref="Base"/> (<c>m:phantom</c>).
/// <para/>
/// <see cref="Show"/> mirrors <c>m:show</c>, whether the base is drawn.
/// <see cref="ZeroWidth"/>/<see cref="ZeroAscent"/>/<see cref="ZeroDescent"/> force the bounding box
/// to zero in that dimension.
/// </summary>
internal sealed record MathPhantom(
    MathArgument Base,
    bool Show,
    bool ZeroAscent,
    bool ZeroDescent,
    bool ZeroWidth
) : MathNode;
