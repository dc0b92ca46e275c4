/*
 * Pairs an XML element with the numbering instance that applies to it and an inline flag.
 */
namespace Lornetec.Docx.Format.Numbering;

using Lornetec.Xml;

public record NumberingEvent(
    IReadOnlyXElement Element,
    NumberingInstance Numbering,
    bool IsInline
);
