using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.NetDocuments;

// Output of NetDocsEchoPathParser. FileName is the filename without the ID segment
// (e.g. "Trial Agreement.docx"). VersionLabel is the version number from the
// filename, or null when the path has no version.
internal readonly record struct NetDocsEchoPathInfo(
    FileName FileName,
    string DocumentId,
    string? VersionLabel);
