using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Comparison.Alignment;

/// <summary>
/// Represents a <see cref="HtmlDivStart"/> <see cref="IBlockContentGroup"/>.
/// </summary>
internal record DivStartPair(HtmlDivStart Left, HtmlDivStart Right) : IBlockContentGroup;

/// <summary>
/// Represents a <see cref="HtmlDivEnd"/> <see cref="IBlockContentGroup"/>.
/// </summary>
internal record DivEndPair(HtmlDivEnd Left, HtmlDivEnd Right) : IBlockContentGroup;
