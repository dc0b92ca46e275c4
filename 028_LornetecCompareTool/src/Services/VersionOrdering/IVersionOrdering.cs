using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;

namespace Lornetec.CompareTool.Services.VersionOrdering;

// <summary>
// The version-ordering matcher: plans how incoming files land against the grid (<see cref="Plan"/>) and
// orders a flat list of files (<see cref="OrderFlat"/>).
// </summary>
public interface IVersionOrdering
{
	// <summary>Whether the behaviour is on.</summary>
	bool IsEnabled { get; }

	// <summary>
	// Plans how the incoming files land against the existing grid. Carries the tool's current
	// <paramref name="licence"/> and the <paramref name="incomingColumn"/> being filled.
	// </summary>
	MatchPlan Plan( IReadOnlyList<GridRow> grid, IReadOnlyList<IInputFile> incoming, MatchLicence licence,
					GridColumn? incomingColumn = null );

	// <summary>
	// Pre-reads the DMS identity for the given files so the synchronous <see cref="Plan"/> can classify them.
	// </summary>
	Task PrepareAsync( IReadOnlyList<IInputFile> files, TimeSpan timeout );

	// <summary>
	// Single-column flat order of the given files.
	// </summary>
	FlatOrdering OrderFlat( IReadOnlyList<IInputFile> files );

	// <summary>
	// Whether the set is exactly one DMS document.
	// </summary>
	bool IsSingleDmsDocument( IReadOnlyList<IInputFile> files );
}
