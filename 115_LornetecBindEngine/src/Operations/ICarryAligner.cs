using System.Text.Json.Nodes;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations;

/// <summary>
/// Two granularities: marker placements for one carry request, or a whole alignment between two
/// texts.
/// </summary>
public interface ICarryAligner
{
    /// <summary>Positions for one carry — where each prior marker now sits on the new source.</summary>
    Task<IReadOnlyList<CarryPlacement>> AlignAsync(CarryAlignRequest request, CancellationToken ct);
    /// <summary>Where each marker of the old text sits in its new counterpart.</summary>
    Task<TextAlignment> AlignTextAsync(DocumentText oldText, DocumentText newText, CancellationToken ct);
}
