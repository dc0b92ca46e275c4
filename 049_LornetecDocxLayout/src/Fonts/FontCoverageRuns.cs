using System.Runtime.CompilerServices;
using Lornetec.Docx.Layout.Text;

namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// Splits a string into maximal runs, each shaped with the face resolved for its characters.
/// </summary>
internal static class FontCoverageRuns
{
    /// <summary>
    /// Resolves each codepoint to a face and groups neighbouring codepoints that resolve to the same face.
    /// </summary>
    /// <remarks>
    /// <para>
    /// An invisible format character is neither resolved nor a run boundary, so it shapes together
    /// with its neighbours. Invisible characters before the first significant one belong to the
    /// first run; a span of nothing but invisible characters resolves like plain text.
    /// </para>
    /// <para>
    /// The runs tile the span from <paramref name="start"/> for <paramref name="length"/> characters exactly.
    /// </para>
    /// </remarks>
    /// <exception cref="T:System.ArgumentNullException"><c>env</c> or <c>text</c> is null.</exception>
    public static IEnumerable<Run> Resolve(
        IFontEnvironment env, string text, int start, int length, string? family, bool bold, bool italic)
    {
        // Arguments are checked when enumeration starts, not at the call, because this is an
        // iterator.
        ArgumentNullException.ThrowIfNull(env);
        ArgumentNullException.ThrowIfNull(text);
        // An empty or negative span yields no runs at all, not even an empty one.
        if (length <= 0)
            yield break;

        var end = start + length;
        var runStart = start;
        ResolvedFont? runFace = null;
        var i = start;
        // The loop advances by whole scalars, so a run boundary never splits a surrogate pair.
        while (i < end)
        {
            (var cp, var width) = SurrogateScalar.DecodeAt(text, i, end);

            // An invisible format character is never resolved and never forces a boundary:
            // it takes the face of the run around it.
            if (InvisibleFormatCharacters.IsInvisible(cp))
            {
                i += width;
                continue;
            }

            // Each significant codepoint is resolved on its own, so neighbouring characters may
            // fall back to different faces.
            var face = env.ResolveForCharacter(family, bold, italic, cp);
            if (runFace is null)
            {
                // The first significant character's face also covers any invisible format
                // characters before it.
                runFace = face;
            }
            else if (!ReferenceEquals(face.Typeface, runFace.Typeface))
            {
                // The run ends at the first character whose face differs; invisible characters
                // just before it stay in the earlier run.
                yield return new(runStart, i - runStart, runFace);
                runStart = i;
                runFace = face;
            }

            i += width;
        }

        // A run of nothing but invisible format characters resolves like plain text.
        yield return new(runStart, end - runStart, runFace ?? env.Resolve(family, bold, italic));
    }

    /// <summary>
    /// One maximal span of a string shaped with a single resolved face.
    /// </summary>
    /// <param name="Start">UTF-16 index of the first character, relative to the whole queried string.</param>
    /// <param name="Length">UTF-16 characters the run covers.</param>
    /// <param name="Font">The face the span shapes with.</param>
    internal readonly record struct Run(int Start, int Length, ResolvedFont Font);
}
