using System.Collections.Generic;
using Lornetec.Utilities.NetStandard.Text;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering;

/// <summary>
/// One unit a render pass fills: either inline text and <c>$</c> tokens, or a whole block for one field.
/// </summary>
internal abstract record DepartureFillGroup
{
    /// <summary>
    /// The private constructor limits subclasses to the nested records, so a switch over Inline and
    /// Block covers every group.
    /// </summary>
    private DepartureFillGroup()
    {
    }

    /// <summary>
    /// Plain text and <c>$</c> tokens, as <see cref="TokenTemplate.Parse"/> produced them.
    /// </summary>
    public sealed record Inline(IReadOnlyList<TemplateSegment> Segments) : DepartureFillGroup;

    /// <summary>
    /// A block filled by the field <paramref name="Field"/>.
    /// </summary>
    public sealed record Block(DepartureField Field) : DepartureFillGroup;
}
