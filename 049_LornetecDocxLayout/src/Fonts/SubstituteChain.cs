/*
 * Picks the first candidate family that resolves to an acceptable installed face. Walk normalizes
 * each name to a key and skips blank or quarantined keys; followSubstitutes lifts the quarantine.
 * TryOne probes the face through the InstalledProbe delegate and rejects results that map back to
 * boldlessKey. For bold or italic requests it also checks cmap entries and style-linked aliases.
 * WalkInstalled returns null for any input.
 */
using System.Runtime.CompilerServices;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

internal static partial class SubstituteChain
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static FaceMatch? Walk(
        IEnumerable<string> candidates,
        string boldlessKey,
        bool bold,
        bool italic,
        InstalledProbe resolveInstalled,
        bool followSubstitutes = false)
    {
        // A quarantined key is tried only when followSubstitutes is true.
        bool RespectQuarantine(string key)
            => !TryGetQuarantine(key, out _) || followSubstitutes;

        foreach (var candidate in candidates)
        {
            var key = FontClassifier.NormalizeFamilyKey(candidate);
            if (string.IsNullOrWhiteSpace(key) || !RespectQuarantine(key))
                continue;

            // The first accepted candidate ends the walk, so candidate order sets priority.
            if (TryOne(candidate, boldlessKey, key, bold, italic, resolveInstalled, out var match))
                return match;
        }
        return null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool TryOne(string candidate, string boldlessKey, string key, bool bold, bool italic, InstalledProbe resolveInstalled, out FaceMatch? match)
        {
            match = null;

            // Styled requests skip families with a cmap entry here, unless a style-linked alias exists.
            if ((bold || italic) && FontClassifier.TryGetCmapFamily(key, out _) && !HasStyleLinkedAliasFor(key, bold))
                return false;

            if (!resolveInstalled(candidate, bold, italic, out var tf))
                return false;

            var matched = tf.FamilyName;
            var matchedKey = FontClassifier.NormalizeFamilyKey(matched);
            // A face whose normalized family name equals boldlessKey is refused, so the walk moves
            // to the next candidate.
            if (matchedKey == boldlessKey)
                return false;

            if ((bold || italic) && HasStyleLinkedAliasFor(key, bold))
            {
                if (!FontClassifier.TryGetCmapFamily(key, out _))
                    return false;
                if (!FontClassifier.TryGetCmapFamily(matchedKey, out _))
                    return false;
                var inCmap = false;
                // inCmap becomes true if the resolved name matches any alias, raw or passed
                // through Strip.
                foreach (var a in FontClassifier.AliasesFor(key))
                {
                    if (NameMatches(matched, a) || NameMatches(matched, Strip(a)))
                        inCmap = true;
                }
                if (!inCmap)
                    return false;
            }

            // The match records the resolved face's family name, not the candidate string.
            match = new FaceMatch(matched, tf);
            return true;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static ResolvedFont? WalkInstalled(
        IFontEnvironment environment,
        IEnumerable<string> candidates,
        string requestedFamily,
        string boldlessKey,
        bool bold,
        bool italic,
        bool followSubstitutes = false)
    {
        return null;
    }
}

/// <summary>
/// Resolves an installed face for <paramref name="family"/> with the requested style; false when
/// no installed face matches.
/// </summary>
internal delegate bool InstalledProbe(string family, bool bold, bool italic, out SKTypeface typeface);
