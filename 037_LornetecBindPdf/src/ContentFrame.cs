using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Graphics.Operations;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// A content stream that draws: the page's own stream, or one form (twice if the Do
/// appears twice).
///
/// <see cref="OwnResources"/> says at build time whether a form defines its own
/// /Resources: the ones that don't draw through the caller's names.
/// </summary>
internal sealed class ContentFrame
{
    /// <summary>
    /// ownResources defaults to true, so a form frame counts as owning its resources unless the
    /// caller passes false.
    /// </summary>
    public ContentFrame(ContentFrame? parent, int doOp, string? name,
        IndirectReference? form, ReadOnlyMemory<byte> bytes, bool ownResources = true)
    {
        Parent = parent;
        DoOp = doOp;
        Name = name;
        Form = form;
        Bytes = bytes;
        // Empty until assigned.
        Ops = Array.Empty<IGraphicsStateOperation>();
        OwnResources = ownResources;
    }

    /// <summary>The calling stream's frame; null for the page's own.</summary>
    public ContentFrame? Parent { get; }

    /// <summary>The draw operator (Do) that runs this frame.</summary>
    public int DoOp { get; }

    /// <summary>The name that draws it; null for the page's own.</summary>
    public string? Name { get; }

    /// <summary>Null for the page's own stream.</summary>
    public IndirectReference? Form { get; }

    public ReadOnlyMemory<byte> Bytes { get; }

    public IReadOnlyList<IGraphicsStateOperation> Ops { get; set; }

    /// <summary>Forms this stream draws.</summary>
    public List<ContentFrame> Children { get; } = new();

    /// <summary>True for the page's stream and for a form that defines its own
    /// /Resources. False for a form that borrows the enclosing dictionary -
    /// <see cref="SharingResources"/> is every frame that draws through this frame's
    /// names, this one included.</summary>
    public bool OwnResources { get; }

    /// <summary>
    /// The walk goes only into children that borrow. A child with its own /Resources stops it, so
    /// that child's borrowing descendants are left out too. This frame always comes first.
    /// </summary>
    public IEnumerable<ContentFrame> SharingResources() =>
        Children.Where(c => !c.OwnResources).SelectMany(c => c.SharingResources()).Prepend(this);

    /// <summary>Root-first path from the page down to this stream.</summary>
    public IEnumerable<ContentFrame> Path()
    {
        // Collected by following Parent up from this frame, then reversed so the page's frame
        // comes first.
        var reversed = new List<ContentFrame>();
        for (var f = this; f is not null; f = f.Parent)
            reversed.Add(f);
        reversed.Reverse();
        return reversed;
    }

    /// <summary>
    /// For example "page &gt; Fm1@4 &gt; Fm2@9": each form is shown by its name and the Do operator
    /// that ran it.
    /// </summary>
    public override string ToString() =>
        string.Join(" > ", Path().Select(f => f.Name is null ? "page" : $"{f.Name}@{f.DoOp}"));
}
