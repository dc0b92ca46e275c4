using System.Collections.Generic;
using System.Linq;
using Lornetec.Html.Compare.Formatting;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.AcceptReject
{
    /// <summary>
    /// Re-derives the <c>data-format</c> and <c>data-start</c> attributes of reassembled list paragraphs.
    /// </summary>
    /// <remarks>
    /// Each paragraph only sees its own marker, so the format that the items of one list share is
    /// recovered here by reading their markers together.
    /// </remarks>
    internal static class ReassembledRuns
    {
        /// <summary>
        /// A paragraph that may be list, with everything read off it.
        /// </summary>
        /// <param name="Paragraph">The paragraph.</param>
        /// <param name="Level">Its indent tier.</param>
        /// <param name="Marker">The marker it carries, or <see langword="null"/> when it has none.</param>
        /// <param name="Numbering">The ruleset of that marker, so it can be read back as a value.</param>
        public sealed record Item(
            HtmlParagraph Paragraph,
            int Level,
            string? Marker,
            Lornetec.Html.Compare.Formatting.TextListMarker.Numbering? Numbering);

        /// <summary>
        /// Gives the items that belong to a run their <c>data-format</c> and <c>data-start</c>.
        /// </summary>
        public static void Reconcile(IReadOnlyList<Item> items)
        {
            foreach (var run in GroupRuns(items))
            {
                AssignFormats(run);
                AssignStarts(run);
            }
        }

        private static IEnumerable<List<Item>> GroupRuns(IReadOnlyList<Item> items)
        {
            var run = new List<Item>();

            foreach (var item in items)
            {
                // A null entry breaks the sequence, so items on either side of it never share a
                // run.
                if (item is null)
                {
                    if (run.Count > 0)
                    {
                        yield return run;
                    }

                    run = new List<Item>();
                    continue;
                }

                run.Add(item);
            }

            if (run.Count > 0)
            {
                yield return run;
            }
        }

        /// <summary>
        /// Collects the ordered items of a run level by level and hands out their formats.
        /// </summary>
        /// <remarks>
        /// A level is flushed when a shallower item follows it, or when an unordered item at or above it does.
        /// </remarks>
        private static void AssignFormats(List<Item> run)
        {
            var held = new Dictionary<int, List<Item>>();

            foreach (var item in run)
            {
                // Deeper levels close when a shallower item arrives, so a nested list never joins
                // items across its parent.
                foreach (var level in held.Keys
                    .Where(level => level > item.Level)
                    .ToList())
                {
                    FlushRun(held[level]);
                    held.Remove(level);
                }

                // An item with no format, or an unordered one, also flushes its own level and
                // everything deeper.
                if (item.Numbering?.Format is null || !item.Numbering.IsOrdered)
                {
                    ReconcileDeeperRuns(item.Level, held);
                    continue;
                }

                if (!held.TryGetValue(item.Level, out var tier))
                {
                    held[item.Level] = tier = new List<Item>();
                }

                tier.Add(item);
            }

            foreach (var tier in held.Values)
            {
                FlushRun(tier);
            }
        }

        /// <summary>
        /// Splits the items carrying an ordinal marker into stretches that read as one list, and gives each
        /// stretch its format.
        /// </summary>
        private static void FlushRun(List<Item> run)
        {
            // Items whose markers have no ordinal token are dropped before splitting, so they
            // never receive a data-format.
            var markers = run.Where(item => TextListMarker.OrdinalToken(item.Marker) != null)
                             .ToList();

            var current = new List<Item>();

            foreach (var item in markers)
            {
                // The stretch closes as soon as adding this item would stop the tokens counting
                // up. For example "a", "b", "d" splits into "a", "b" and then "d".
                if (current.Count > 0 && !ReadsAsOneList(Tokens(current.Append(item))))
                {
                    RunFormats(current);
                    current = new List<Item>();
                }

                current.Add(item);
            }

            RunFormats(current);
        }

        private static List<string> Tokens(IEnumerable<Item> items) =>
            items.Select(item => TextListMarker.OrdinalToken(item.Marker)!).ToList();

        /// <summary>
        /// Whether a run of marker tokens can be read as the one list counting up.
        /// </summary>
        /// <remarks>
        /// The run must resolve to a format, and in that format each token must follow the one before it.
        /// </remarks>
        internal static bool ReadsAsOneList(IReadOnlyList<string> tokens)
        {
            var format = ResolveFormat(tokens);

            return format != null && ReadsAs(tokens, format);
        }

        private static void RunFormats(List<Item> run)
        {
            if (run.Count == 0)
            {
                return;
            }

            var format = ResolveFormat(Tokens(run));

            if (format is null)
            {
                // When no single format fits, data-format is left as it is rather than guessed.
                return;
            }

            foreach (var item in run)
            {
                item.Paragraph.Attributes["data-format"] = format;
            }
        }

        /// <summary>
        /// Reads one alphabet's run of markers back to the format it was counted in.
        /// </summary>
        /// <remarks>
        /// Tokens that fit only letters or only Roman numerals settle it. Tokens that fit both are taken as
        /// whichever of the two counts up through the run.
        /// </remarks>
        internal static string? ResolveFormat(IReadOnlyList<string> tokens)
        {
            // Only alphabetic tokens are resolved, so digit markers always give null here.
            if (tokens.Count == 0 || !tokens.All(token => token.All(char.IsLetter)))
            {
                return null;
            }

            // The case of the first token decides both candidate formats for the whole run.
            var uppercase = tokens[0].All(char.IsUpper);
            var plain = uppercase ? "A" : "a";
            var roman = uppercase ? "I" : "i";

            bool AnyPlain(string token) => TextListMarker.IsRepeatedLetter(token) && char.IsUpper(token[0]) == uppercase;
            bool AnyRoman(string token) => token.All(character => (uppercase ? "IVXLCDM" : "ivxlcdm").Contains(character));

            var satisfiesPlain = tokens.All(AnyPlain);
            var satisfiesRoman = tokens.All(AnyRoman);

            if (satisfiesPlain && !satisfiesRoman)
            {
                return plain;
            }

            if (satisfiesRoman && !satisfiesPlain)
            {
                return roman;
            }

            // Fitting neither alphabet gives null, and fitting only letters was handled above.
            if (!satisfiesRoman)
            {
                return null;
            }

            // Tokens such as "i", "v", "x" fit both alphabets, so the first reading that counts up
            // by one wins.
            var readsAsNumerals = ReadsAs(tokens, roman);
            var readsAsLetters = ReadsAs(tokens, plain);

            if (readsAsNumerals != readsAsLetters)
            {
                return readsAsLetters ? plain : roman;
            }

            // Both read the run alike: a run that begins at the first letter is taken as letters, any other
            // as numerals.
            var indexing = new Lornetec.Html.Compare.Formatting.TextListMarker.Numbering(plain, null);

            // Example: "c", "d" counts up either way. It starts at index 1 in neither case, so it
            // is taken as numerals.
            return Lornetec.Html.Compare.Formatting.TextListMarker.ReadIndex(tokens[0], indexing) == 1
                ? plain
                : roman;
        }

        private static bool ReadsAs(IReadOnlyList<string> tokens, string format)
        {
            var indexing = new Lornetec.Html.Compare.Formatting.TextListMarker.Numbering(format, null);

            // A single token has no pair to compare, so it always reads as counting up.
            for (var i = 1; i < tokens.Count; i++)
            {
                if (TextListMarker.ReadIndex(tokens[i], indexing) != TextListMarker.ReadIndex(tokens[i - 1], indexing) + 1)
                {
                    return false;
                }
            }

            return true;
        }

        private static void AssignStarts(List<Item> run)
        {
            var tier = new Dictionary<int, (string Format, int Start)>();

            foreach (var item in run)
            {
                // Deeper levels end when a shallower item follows them.
                foreach (var level in tier.Keys.Where(level => level > item.Level).ToList())
                {
                    tier.Remove(level);
                }

                // A paragraph without data-list ends every open level, so a later list starts
                // afresh.
                if (item.Paragraph.Attributes["data-list"] is null)
                {
                    tier.Clear();
                    continue;
                }

                if (item.Marker is null || item.Numbering is null)
                {
                    continue;
                }

                // A data-format set by AssignFormats takes precedence over the marker's own
                // format, which is why formats are assigned first.
                var format = item.Paragraph.Attributes["data-format"] ?? item.Numbering.Format!;
                var marker = item.Marker;
                var indexing = item.Numbering with { Format = format };
                var index = Lornetec.Html.Compare.Formatting.TextListMarker.ReadIndex(marker, indexing);

                // A level that begins afresh or changes format gets its value as data-start, unless it
                // begins at one. Otherwise an item that does not follow the one before it gets one too.
                if ((!tier.TryGetValue(item.Level, out var previous) || previous.Format != format) ? index != 1 : index != previous.Start + 1)
                {
                    // The invariant culture keeps the digits plain whatever the thread culture is.
                    item.Paragraph.Attributes["data-start"] = index.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }

                tier[item.Level] = (format, index);
            }
        }

        private static void ReconcileDeeperRuns(int level, Dictionary<int, List<Item>> held)
        {
            // Unlike the flush in AssignFormats, this closes the item's own level too, because an
            // unordered item ends it.
            foreach (var deeper in held.Keys.Where(l => l >= level).ToList())
            {
                FlushRun(held[deeper]);
                held.Remove(deeper);
            }
        }
    }
}
