/*
 * Finds Word fields whose instruction names a document property such as author, title or page
 * count, and treats their cached result text as metadata. Simple fields (w:fldSimple) and complex
 * begin/separate/end fields are collected from every content part and, when present, the comments
 * part. Both operations handle simple fields across all roots before complex ones. Scan only
 * reports entries. Clean asks the policy about each entry, then clears or rewrites the cached text
 * in place and records the chosen action. Fields with an unlisted instruction or no cached text
 * yield no entry.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Common.Utilities;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

internal class CachedFields : IStep
{
    // ReSharper disable once StringLiteralTypo
    private static readonly Dictionary<string, Func<string, MetadataEntry>> METADATA_FIELDS = new(StringComparer.OrdinalIgnoreCase)
    {
        { "UserName", static text => new MetadataEntry.UserName(text) },
        { "UserAddress", static text => new MetadataEntry.UserAddress(text) },
        { "UserInitials", static text => new MetadataEntry.UserInitials(text) },
        { "Author", static text => new MetadataEntry.Author(text) },
        { "Title", static text => new MetadataEntry.Title(text) },
        { "Subject", static text => new MetadataEntry.Subject(text) },
        { "Keywords", static text => new MetadataEntry.Keywords(text) },
        { "LastSavedBy", static text => new MetadataEntry.LastSavedBy(text) },
        { "CreateDate", static text => new MetadataEntry.CreatedDate(text) },
        { "SaveDate", static text => new MetadataEntry.ModifiedDate(text) },
        { "PrintDate", static text => new MetadataEntry.PrintedDate(text) },
        { "EditTime", static text => new MetadataEntry.TotalEditingTime(text) },
        { "NumPages", static text => new MetadataEntry.Pages(text) },
        { "NumWords", static text => new MetadataEntry.Words(text) },
        { "NumChars", static text => new MetadataEntry.Characters(text) },
        { "RevNum", static text => new MetadataEntry.RevisionNumber(text) },
    };

    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        var roots = GetRoots(doc);
        foreach (var root in roots)
        {
            foreach (var item in GetSimpleFieldItems(root))
            {
                report.Add(item.Entry);
            }
        }
        // In this second pass, complex spans without an entry are skipped; they are produced only
        // so the cleaner can clear and track them.
        foreach (var root in roots)
        {
            foreach (var item in GetComplexFieldItems(root))
            {
                if (item.Entry is not null)
                {
                    report.Add(item.Entry);
                }
            }
        }
    }

    public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        var roots = GetRoots(doc);
        foreach (var root in roots)
        {
            CleanSimpleFields(policy, root, report);
        }
        foreach (var root in roots)
        {
            CleanComplexFields(policy, root, report);
        }
    }

    private static IEnumerable<XElement> GetRoots(DocxDocument doc)
    {
        // The comments part may be absent, which leaves a null root. WhereNotNull drops it
        // together with any content part that has no root.
        return doc.ContentParts.Select(static p => p.XRoot).Concat(new[] { ((DocxPart)doc.MainDocxPart.CommentsPart)?.XRoot }).WhereNotNull();
    }

    private static void CleanSimpleFields(IPolicy policy, XElement root, FileCleaningBuilder report)
    {
        // The items are copied to a list first, because removing or rewriting elements while the
        // lazy Descendants query is still running would disturb the enumeration.
        foreach (var (field, entry) in GetSimpleFieldItems(root).ToList())
        {
            // Preserve leaves the field untouched, but its action is still recorded below.
            var action = policy.GetAction(report.Path, entry);
            if (action is not CleaningAction.Preserve)
            {
                switch (action)
                {
                    case CleaningAction.Remove:
                        // Removes every child, i.e. the cached result, while the fldSimple element
                        // and its instr attribute stay.
                        field.Elements().Remove();
                        break;
                    case CleaningAction.StringReplace replace:
                        // Text split over runs, e.g. "ab" and "cd", collapses into the first w:t,
                        // which holds the replacement; the other w:t nodes are removed.
                        var values = field.Descendants(XNames.W.t).ToList();
                        values.First().AssertNotNull().SetValue(replace.Value);
                        values.Skip(1).Remove();
                        break;
                }
            }
            report.Add(entry, action);
        }
    }

    private static void CleanComplexFields(IPolicy policy, XElement root, FileCleaningBuilder report)
    {
        // Set once a metadata span is removed or replaced. While it is set, following spans
        // without an entry also lose their cached text, until a span flagged outermost has been
        // processed.
        var removing = false;
        foreach (var item in GetComplexFieldItems(root).ToList())
        {
            if (item.Entry is null)
            {
                if (removing)
                {
                    item.Content.Remove();
                }
            }
            else
            {
                var action = policy.GetAction(report.Path, item.Entry);
                if (action is not CleaningAction.Preserve)
                {
                    switch (action)
                    {
                        case CleaningAction.Remove:
                            removing = true;
                            item.Content.Remove();
                            break;
                        case CleaningAction.StringReplace replace:
                            removing = true;
                            // Content holds the span's w:t elements. It cannot be empty here,
                            // because an entry is only built from non-empty text of those same
                            // elements.
                            var values = item.Content.ToList();
                            values.First().AssertNotNull().SetValue(replace.Value);
                            values.Skip(1).Remove();
                            break;
                    }
                }
                report.Add(item.Entry, action);
            }
            // The reset happens after the item is handled, so an outermost span without an entry
            // is still cleared.
            if (item.IsOutermost)
            {
                removing = false;
            }
        }
    }

    private sealed record SimpleFieldItem(XElement Field, MetadataEntry Entry);

    private static IEnumerable<SimpleFieldItem> GetSimpleFieldItems(XElement root)
    {
        return root
            .Descendants(XNames.W.fldSimple).BufferOne()
            .Select(static field =>
            {
                // A missing instr attribute is treated as an empty instruction.
                if (!TryGetSimpleMetadataFieldToEntry(field.Attribute(XNames.W.instr)?.Value ?? "", out var toEntry)) return null;

                var text = field.Elements().Select(static e => e.Value).StringConcat();
                // An empty cached result has nothing to expose, so the field is skipped.
                if (text.IsNullOrEmpty()) return null;

                return new SimpleFieldItem(field, toEntry(text));
            })
            .WhereNotNull();
    }

    /// <summary>
    /// Entry is null for spans that are not metadata fields or have no cached text. They are kept
    /// so the cleaner can clear them and see where an outermost field ends.
    /// </summary>
    private sealed record ComplexFieldItem(XElement[] Content, MetadataEntry? Entry, bool IsOutermost);

    private static IEnumerable<ComplexFieldItem> GetComplexFieldItems(XElement root)
    {
        return ComplexFieldEnumerator.Enumerate(root).Select<ComplexFieldSpan, ComplexFieldItem>(static span =>
        {
            // Without a separator there is no cached result, so the span gets empty content and no
            // entry.
            if (span.Sep is null)
            {
                //  Renders without separator.
                return new([], null, span.IsOutermost);
            }

            // Collects the w:t elements in the cached result, including cached elements that are
            // themselves w:t.
            var content = span.CachedContent.SelectMany(static e => e.DescendantsAndSelf(XNames.W.t)).ToArray();

            var text = content.Select(static t => t.Value).StringConcat();
            if (text.IsNullOrEmpty()) return new(content, null, span.IsOutermost);

            // The instruction is rebuilt from every instrText between begin and separator, since
            // it may be split over runs, e.g. " AUT" and "HOR " join to " AUTHOR ".
            if (!TryGetSimpleMetadataFieldToEntry(span.BetweenBeginAndSep.SelectMany(static e => e.Descendants(XNames.W.instrText)).Select(static e => e.Value).StringConcat(), out var toEntry))
            {
                return new(content, null, span.IsOutermost);
            }

            return new(content, toEntry(text), span.IsOutermost);
        });
    }

    private static bool TryGetSimpleMetadataFieldToEntry(string text, [NotNullWhen(true)] out Func<string, MetadataEntry>? toEntry)
    {
        // Only the first token counts. It must be an argument token with non-null text, which is
        // then looked up in METADATA_FIELDS.
        if (InstrTextTokenizer.Tokenize(text).FirstOrDefault() is InstrTextToken.Arg { Text: { } name } && METADATA_FIELDS.TryGetValue(name, out toEntry))
        {
            return true;
        }
        toEntry = null;
        return false;
    }
}
