/*
 * Record bundling an optional refusal response with lists of kept indices, refused outcomes and
 * copy strings.
 */
using System.Collections.Generic;
using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

internal sealed record MipExportDecision(
    PostprocessedExportResponse? Refusal,
    IReadOnlyList<int> KeptIndices,
    IReadOnlyList<ExportItemOutcomeDto> Refused,
    IReadOnlyList<string> UnprotectedCopies);
