/*
 * Produces prepared text for a library document, asynchronously.
 */
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Redaction;

public interface ITextPreparation
{
    Task<string> PrepareAsync(LibraryDocument document, CancellationToken ct);
}
