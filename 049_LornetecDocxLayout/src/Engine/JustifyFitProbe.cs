/*
 * A per-thread hook: ThreadStatic gives each thread its own Observer, which is null until that
 * thread sets it.
 */
namespace Lornetec.Docx.Layout.Engine;

internal static class JustifyFitProbe
{
    [ThreadStatic]
    internal static Action<JustifyFitDecision>? Observer;
}
