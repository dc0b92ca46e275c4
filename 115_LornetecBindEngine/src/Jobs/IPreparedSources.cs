/*
 * Looks up the prepared source for one version of a library document.
 */
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Jobs;

public interface IPreparedSources
{
    PreparedSource Find(LibraryDocument document, int version);
}
