/*
 * Holds two compiled text queries together as one internal record for redaction.
 */
using Lornetec.Bind.Text;

namespace Lornetec.Bind.Engine.Redaction;

internal sealed record AppliedQueries(
    CompiledQuery Pages,
    CompiledQuery Written);
