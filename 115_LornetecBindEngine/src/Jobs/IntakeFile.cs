using System;
using System.IO;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Jobs
{

/// <param name="Name">The file's name.</param>
/// <param name="Ref">Where the file comes from.</param>
/// <param name="Read">Reads the file's bytes.</param>
public sealed record IntakeFile(
    string Name,
    SourceRef Ref,
    Func<byte[]> Read)
{
    public string? Id { get; init; }

    public string? Date { get; init; }

    /// <summary>
    /// Zero when unset, so zero alone does not tell an uncounted file from one with no pages.
    /// </summary>
    public int PageCount { get; init; }

    public bool Encrypted { get; init; }

    public int? Version { get; init; }

    public string? Location { get; init; }

    public string? MovedFrom { get; init; }

    /// <summary>
    /// The name without its extension, or the whole name when nothing would be left.
    /// </summary>
    public string Title
    {
        get
        {
            // For ".pdf" this gives an empty string, so Title falls back to ".pdf"; "a.b.pdf"
            // gives "a.b".
            var title = Path.GetFileNameWithoutExtension(Name);
            return string.IsNullOrEmpty(title) ? Name : title;
        }
    }

    /// <summary>
    /// The name's extension, as <see cref="SourceFiles.FormatOf"/> spells it.
    /// </summary>
    public string Format => SourceFiles.FormatOf(Name);
}
}
