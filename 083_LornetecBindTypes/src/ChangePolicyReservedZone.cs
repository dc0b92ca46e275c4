using System.Diagnostics.CodeAnalysis;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Nodes;

using System.Linq;

#nullable enable
namespace Lornetec.Bind.Types
{
    /// <summary>
    /// A reserved band along one edge of the page where new content must stay blank.
    /// </summary>
    public sealed record ChangePolicyReservedZone
    {
        /// <summary>
        /// Which edge of the page this band is measured from.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonPropertyName("edge")]
        public required ChangePolicyReservedZoneEdge Edge { get; init; }
        /// <summary>
        /// Depth of the reserved band along that edge, measured inward, in points.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonPropertyName("heightPt")]
        public required double HeightPt { get; init; }
    }
}
#nullable restore
