/*
 * Rewrites paragraphs that contain LISTNUM fields so that each field's result is replaced by a
 * label computed from shared numbering counters. ResolveListNumFields copies inlines through and,
 * for each LISTNUM begin marker, skips to its matching end marker and puts one computed TextRun
 * between them. ComputeListNumLabel parses the instruction, resolves a list key and level table
 * through ResolveListNumSequence, advances that key's counter and formats the label. The
 * NumberingCounters instance is mutated (current key, last level per key, cached level tables,
 * counters), so the order of calls decides which numbers are produced.
 */
using System.Text;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Resolves LISTNUM complex fields: computes the list label against the
/// shared numbering counter state and replaces the field's result runs
/// with that computed label.
/// </summary>
internal static class ListNumResolver
{
    // The built-in list names a LISTNUM field may refer to.
    private static readonly HashSet<string> s_namedBuiltIns = new(StringComparer.OrdinalIgnoreCase)
    {
        "NUMBERDEFAULT", "OUTLINEDEFAULT", "LEGALDEFAULT",
    };

    internal static ParagraphModel ResolveListNumFields(
        ParagraphModel paragraph,
        NumberingDefinitions numbering,
        List<Diagnostic> diagnostics,
        NumberingCounters counters)
    {
        // A quick pre-scan: a paragraph with no LISTNUM begin marker is returned as the same
        // instance, with no copy.
        var inlines = paragraph.Inlines;
        var hasListNum = false;

        foreach (var inline in inlines)
        {
            if (inline is FieldStartModel { Kind: FieldKind.ListNum })
            {
                hasListNum = true;
                break;
            }
        }

        if (!hasListNum)
        {
            return paragraph;
        }

        var resolved = new List<Inline>(inlines.Count);

        for (var i = 0; i < inlines.Count; i++)
        {
            if (inlines[i] is not FieldStartModel { Kind: FieldKind.ListNum } beginMarker)
            {
                resolved.Add(inlines[i]);
                continue;
            }

            resolved.Add(inlines[i]);

            // The begin marker counts as depth 1, and nested fields raise and lower the depth, so
            // only the matching end stops the scan. For begin, nested begin, nested end, text,
            // end, the depth runs 1→2→1→0 and everything between is dropped.
            var depth = 1;
            var j = i + 1;

            for (; j < inlines.Count; j++)
            {
                if (inlines[j] is FieldStartModel)
                {
                    depth++;
                }
                else if (inlines[j] is FieldEndModel)
                {
                    if (--depth == 0)
                    {
                        break;
                    }
                }
            }

            var (label, labelFormat) = ComputeListNumLabel(beginMarker, numbering, diagnostics, counters);

            // An empty label, which happens when the level has no definition, inserts nothing, so
            // the field is left empty.
            if (label.Length > 0)
            {
                var sourcePath = string.IsNullOrEmpty(beginMarker.SourcePath) ? "listnum" : beginMarker.SourcePath + "/listnum";
                resolved.Add(new TextRun(label, labelFormat)
                {
                    SourcePath = sourcePath,
                });
            }

            // With no matching end marker, j equals Count and i is not advanced. The inlines after
            // the begin marker are then kept and processed as ordinary content after the label.
            if (j < inlines.Count)
            {
                resolved.Add(inlines[j]);
                i = j;
            }
        }

        return paragraph with { Inlines = resolved };
    }

    private static (string Label, RunProperties Format) ComputeListNumLabel(
        FieldStartModel begin,
        NumberingDefinitions numbering,
        List<Diagnostic> diagnostics,
        NumberingCounters counters)
    {
        var (name, levelOut, startOut) = ParseListNumInstruction(begin.Instruction);
        var (listKey, sequence) = ResolveListNumSequence(name, numbering, counters);

        int toLevel;

        // Examples: \l 3 gives level 2; \l 0 clamps to 0; \l 20 clamps to 8.
        if (levelOut is { } parsedLevel)
        {
            // One-based instruction level → zero-based level.
            toLevel = Math.Clamp(parsedLevel - 1, 0, 8);
        }
        else
        {
            // Without \l, the last level used for this key is reused, or level 0 on first use.
            toLevel = counters.ListLastLevel.GetValueOrDefault(listKey);
        }

        if (!counters.ListNumCounters.TryGetValue(listKey, out var counter))
        {
            counters.ListNumCounters[listKey] = counter = new CounterState();
        }

        var values = startOut is { } startValue
            ? counter.AdvanceTo(toLevel, sequence, startValue)
            : counter.Advance(toLevel, sequence);

        // The current key and last level are recorded even when no label is produced, so a
        // following unnamed or level-less field continues from here.
        counters.CurrentListKey = listKey;
        counters.ListLastLevel[listKey] = toLevel;

        // Guards a level table shorter than the level index. A null entry yields an empty label.
        var toDef = toLevel < sequence.Length ? sequence[toLevel] : null;

        if (toDef is null)
        {
            return (string.Empty, begin.Properties);
        }

        var labelText = OrdinalFormatter.BuildLabel(toDef, sequence, values, diagnostics, begin.SourcePath);

        if (toDef.Format is NumberFormat.Bullet)
        {
            labelText = OrdinalFormatter.MapBulletToUnicode(labelText);
        }

        // The level's run properties are applied over the begin run's properties.
        var labelFormat = NumberingLabelBuilder.ApplyLevelRunProperties(begin.Properties, toDef.RunProperties);

        return (labelText, labelFormat);
    }

    /// <summary>
    /// Resolves a LISTNUM field name to the counter state it advances and the level
    /// definitions it formats with. A nil name continues the current list
    /// (the outline default when no list is current).
    /// </summary>
    private static (string Key, NumberingLevel?[] Levels) ResolveListNumSequence(
        string? name, NumberingDefinitions numbering, NumberingCounters counters)
    {
        string key;

        if (name is not null)
        {
            // A built-in name keys as itself; any other name goes through the
            // abstract-name lookup first, and keys by the name only when nothing
            // matches.
            var normalized = name.ToUpperInvariant();

            if (s_namedBuiltIns.Contains(normalized))
            {
                key = "builtin:" + normalized;
            }
            else if (numbering.GetAbstractNumIdByName(name) is { } abstractId)
            {
                key = $"abstract:{abstractId}";
            }
            else
            {
                key = "name:" + normalized;
            }
        }
        else
        {
            // A field with no name joins whatever list the previous LISTNUM field used.
            key = counters.CurrentListKey ?? "builtin:OUTLINEDEFAULT";
        }

        // Level tables are cached per key, so every field with the same key formats against the
        // same array.
        if (!counters.ListLevels.TryGetValue(key, out var levels))
        {
            levels = BuildListSequence(key, numbering);
            counters.ListLevels[key] = levels;
        }

        return (key, levels);
    }

    private static NumberingLevel?[] BuildListSequence(string key, NumberingDefinitions numbering)
    {
        // The abstract id is read back from the key built in ResolveListNumSequence. An id that no
        // longer resolves falls through to the default table.
        if (key.StartsWith("abstract:", StringComparison.Ordinal)
            && int.TryParse(key.AsSpan("abstract:".Length), out var abstractNumId)
            && numbering.AbstractNumbers.TryGetValue(abstractNumId, out var abstractDef))
        {
            var sequence = new NumberingLevel?[9];

            foreach (var (level, def) in abstractDef.Levels)
            {
                // Levels outside 0–8 are ignored, and levels missing from the definition stay
                // null, which later yields an empty label.
                if (level is >= 0 and < 9)
                {
                    sequence[level] = def;
                }
            }

            return sequence;
        }

        // A built-in (or a name with no abstract definition): one synthesized
        // default level table covers them.
        return SynthesizeDefaultLevels();
    }

    /// <summary>
    /// Each level n gets decimal text listing all ancestor placeholders. Level 2, for example, gets
    /// "%1.%2.%3.", starting at 1 with a tab suffix.
    /// </summary>
    private static NumberingLevel?[] SynthesizeDefaultLevels()
    {
        var sequence = new NumberingLevel?[9];

        for (var level = 0; level < 9; level++)
        {
            var text = new StringBuilder();

            for (var ph = 1; ph <= level + 1; ph++)
            {
                text.Append('%').Append(ph).Append('.');
            }

            sequence[level] = new NumberingLevel
            {
                Level = level,
                Format = NumberFormat.Decimal,
                LevelText = text.ToString(),
                Start = 1,
                Suffix = LevelSuffix.Tab,
            };
        }

        return sequence;
    }

    private static (string? Name, int? Level, int? Start) ParseListNumInstruction(string? instruction)
    {
        var tokens = FieldInstructionParser.Tokenize(instruction);
        string? name = null;
        int? level = null;
        int? start = null;

        // Starts at index 1 to skip the field keyword. The first non-switch token becomes the
        // name, and later ones are ignored.
        for (var i = 1; i < tokens.Count; i++)
        {
            var token = tokens[i];

            if (token.StartsWith('\\'))
            {
                // The switch letter is case-insensitive. Its value is either attached ("\l3" gives
                // "3") or taken from the next non-switch token, so ["LISTNUM","MyList","\l","3"]
                // gives name MyList and level 3.
                var switchName = token.Length >= 2 ? char.ToLowerInvariant(token[1]) : '\0';
                var value = token.Length > 2 ? token[2..] : null;

                if (string.IsNullOrEmpty(value) && i + 1 < tokens.Count && !tokens[i + 1].StartsWith('\\'))
                {
                    value = tokens[++i];
                }

                // Unparseable values are ignored, and switches other than l and s still consume
                // their following value token.
                if (switchName == 'l' && ParseInteger(value) is { } parsedLevel)
                {
                    level = parsedLevel;
                }
                else if (switchName == 's' && ParseInteger(value) is { } parsedStart)
                {
                    start = parsedStart;
                }

                continue;
            }

            name ??= token;
        }

        return (name, level, start);
    }

    /// <summary>
    /// Parses with the invariant culture after trimming. A leading sign is accepted, so a negative
    /// \l value later clamps to level 0.
    /// </summary>
    private static int? ParseInteger(string? value) =>
        int.TryParse(value?.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var parsed)
            ? parsed
            : null;
}
