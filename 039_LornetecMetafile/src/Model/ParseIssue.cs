/*
 * Holds one retained problem with its record type, offset and detail.
 */
namespace Lornetec.Metafile.Model;

internal readonly record struct ParseIssue(IssueKind Kind, RecordFamily Family, uint RecordType, int Offset, string Detail);
