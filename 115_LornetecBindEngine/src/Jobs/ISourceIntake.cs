using System.Runtime.CompilerServices;
using Lornetec.Bind.Worker.Contracts;

using Lornetec.Bind.Types;
using System.Collections.Generic;

namespace Lornetec.Bind.Engine.Jobs
{

/// <summary>
/// Check and Preview have bodies, so an implementer need supply only List.
/// </summary>
public interface ISourceIntake
{
    /// <summary>
    /// Lists the intake files of a source, given what the library already holds.
    /// </summary>
    public IntakeListing List(
        NewSourceDto source,
        IReadOnlyList<string> library);

    /// <summary>
    /// The same listing, also handed the checks made before this one.
    /// By default the earlier checks are ignored and the source is listed again.
    /// </summary>
    public IntakeListing Check(
        NewSourceDto source,
        IReadOnlyList<string> library,
        IReadOnlyList<SourceCheck> earlier)
    {
        return List(source, library);
    }

    /// <summary>
    /// A preview of a source, if the intake offers one; none by default.
    /// </summary>
    public SourcePreviewDto? Preview(NewSourceDto source)
    {
        // Null means the intake offers no preview; it is not an error.
        return null;
    }
}
}
