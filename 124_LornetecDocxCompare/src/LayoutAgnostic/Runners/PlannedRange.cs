/*
 * Pairs a range's body elements with the part id per header/footer kind.
 */
namespace Lornetec.Docx.Compare.LayoutAgnostic.Runners;

using Lornetec.Xml;

internal sealed record PlannedRange(IReadOnlyList<XElement> Hosts, IReadOnlyDictionary<XName, string> Parts);
