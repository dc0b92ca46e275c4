/*
 * Pairs one character with its span kind, source element and offset; a Group of 0 is read as
 * having no change group to join.
 */
namespace Lornetec.Docx.RedlineSideBySide;

internal record struct Atom(char Value, SpanKind Kind, Xml.XElement Source, int Offset, int Group = 0,
                                     string? Alias = null);
