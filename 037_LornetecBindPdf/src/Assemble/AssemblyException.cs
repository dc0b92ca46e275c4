using System;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Carries the failing step and the section / fragment id when known.
/// </summary>
public sealed class AssemblyException : Exception
{
    /// <summary>Stable step codes.</summary>
    public const string Stamp = "stamp";

    /// <summary>Step code for generic assembly validation failures.</summary>
    public const string Assemble = "assemble";

    public string Step { get; }

    /// <summary>
    /// Null when the id is unknown.
    /// </summary>
    public string? EntryId { get; }

    public AssemblyException(string step, string? entryId, Exception inner)
        : base(entryId is null ? $"{step}: {inner.Message}" : $"{step} ({entryId}): {inner.Message}", inner)
    {
        Step = step;
        EntryId = entryId;
    }

    internal sealed class Place
    {
        /// <summary>
        /// Defaults to the generic step until work sets a specific one.
        /// </summary>
        public string Step { get; set; } = Assemble;

        public string? EntryId { get; set; }
    }
}
