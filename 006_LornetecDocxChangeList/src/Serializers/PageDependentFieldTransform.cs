/*
 * Fills page-number and page-count field tokens in a stream of change operations with values taken
 * from a computed page layout. The operations are first cut into sections at end-of-section
 * tokens, keeping trailing header, footer and footnote operations with the section they follow.
 * Page numbers and counts are then worked out per section and written into the tokens by walking
 * each operation's token tree. With no layout, the operations come back in order, unchanged.
 */
using Lornetec.Docx.ChangeList.Layout;
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.Serializers;

internal static class PageDependentFieldTransform
{
    public static IEnumerable<OperationWithPart> Run(IEnumerable<OperationWithPart> operations, DocxLayout? layout)
    {
        var sections = Sections(operations);
        // Sections are built either way, so the output order matches the input order even when
        // nothing is transformed.
        return layout is not null ? sections.SelectMany(sect => Transform(sect, layout)) : sections.SelectMany(sect => sect.Operations);
    }

    private static List<Section> Sections(IEnumerable<OperationWithPart> operations)
    {
        var sections = SplitIntoSections(operations).ToList();
        // A trailing section with no properties that holds only non-main-part operations, such as
        // headers or footers after the last break, is folded into the section before it rather
        // than standing alone.
        if (sections.Count > 1 && sections[^1].Properties is null && sections[^1].Operations.TrueForAll(op => op.Part.PartType != PartType.Main))
        {
            sections[^2].Operations.AddRange(sections[^1].Operations);
            sections.RemoveAt(sections.Count - 1);
        }

        return sections;
    }

    private static IEnumerable<Section> SplitIntoSections(IEnumerable<OperationWithPart> operations)
    {
        var current = new List<OperationWithPart>();
        SectionProperties? properties = null;
        SectionProperties? nextProperties = null;
        using var enumerator = operations.GetEnumerator();
        while (enumerator.MoveNext())
        {
            // Operations before any end-of-section token just accumulate in the current section.
            if (enumerator.Current.Operation is not IUnaryOperation { Token: EndOfSectionToken s })
            {
                current.Add(enumerator.Current);
                continue;
            }

            current.Add(enumerator.Current);
            properties = s.Properties;
            // After a section break, further breaks and header, footer or footnote operations
            // still belong to the closing section. The first other operation starts the next
            // section.
            while (enumerator.MoveNext())
            {
                var (o, annotation) = enumerator.Current;
                if (o is IUnaryOperation { Token: EndOfSectionToken s2 })
                {
                    current.Add(enumerator.Current);
                    // Properties of a later break in the same run are kept for the next section,
                    // in case no further break sets them.
                    nextProperties = s2.Properties;
                    continue;
                }

                if (annotation.PartType is PartType.Header or PartType.Footer or PartType.Footnote)
                {
                    current.Add(enumerator.Current);
                }
                else
                {
                    yield return new Section(current, properties);
                    current = new List<OperationWithPart> { enumerator.Current };
                    properties = nextProperties;
                    nextProperties = null;
                    // Control returns to the outer loop, which continues with the operation after
                    // the one that opened the new section.
                    break;
                }
            }
        }

        // Operations after the last break form a final section, which has null properties if no
        // break followed the last section boundary.
        if (current.Any())
        {
            yield return new Section(current, properties);
        }
    }

    private static IEnumerable<OperationWithPart> Transform(Section section, DocxLayout layout)
    {
        var data = DataForSection(section, layout);
        return TransformRec(section, data);
    }

    private static SectionData DataForSection(Section section, DocxLayout layout)
    {
        var start = section.Properties?.GetValueOrDefault<PgNumType>()?.Start;
        var firstPgNum = section.Operations
            .SelectMany(op => op.Operation.GetTokens())
            .Where(static t => t.Region is not null)
            .SelectMany(static t => t.Region!)
            .Select(static r => r.PageIndex)
            .Cast<int?>()
            .WhereNotNull()
            .FirstOrDefault();
        // The offset maps zero-based page indexes to displayed numbers. With a start value of 5
        // and a first page index of 3 the offset is 2, so index 3 shows 5. Without both values,
        // index 0 shows 1.
        var offset = start is not null && firstPgNum is not null
            ? start.Value - firstPgNum.Value
            : 1;

        // The last page is found by scanning the operations backwards for the first token carrying
        // a region.
        var lastPgNum = section.Operations
            .EnumerateReversed()
            .SelectMany(op => op.Operation.GetTokens())
            .Where(static t => t.Region is not null)
            .SelectMany(static t => t.Region!)
            .Select(static r => r.PageIndex)
            .Cast<int?>()
            .WhereNotNull()
            .FirstOrDefault();
        // For first index 3 and last index 6 this gives 4 pages. It is null when no token in the
        // section has a page region.
        var sectionPages = lastPgNum is not null && firstPgNum is not null ? lastPgNum.Value - firstPgNum.Value + 1 : default(int?);
        return new SectionData(offset, layout.PageCount, sectionPages);
    }

    private static IEnumerable<OperationWithPart> TransformRec(Section section, SectionData data)
    {
        foreach (var op in section.Operations)
        {
            // Only operations containing a page number or page count token anywhere in their token
            // tree are rebuilt; the rest pass through as they are.
            if (!op.Operation.GetTokens().SelectMany(static t => t.DescendantsAndSelf()).Any(static t => t is PageNumberToken or PageCountToken))
            {
                // No need to transform the operation
                yield return op;
                continue;
            }

            var transformed = op with { Operation = TransformRec(op.Operation, data) };
            yield return transformed;
        }
    }

    private static IOperation TransformRec(IOperation operation, SectionData data)
    {
        // Each operation kind is rebuilt with its tokens transformed. An unhandled operation kind
        // throws ArgumentOutOfRangeException.
        return operation switch
        {
            UnaryOperation op => op with { Token = TransformRec(op.Token, data) },
            Replacement op => op with { Deletion = TransformRec(op.Deletion, data), Insertion = TransformRec(op.Insertion, data) },
            MoveSubOperation op => op with { Token = (RunContentToken)TransformRec(op.Token, data) },
            CommentAnchorOperation op => op with { Token = (CommentAnchorToken)TransformRec(op.Token, data) },
            MoveOperation op => op with { SubOperations = op.SubOperations.Select(op => TransformRec(op, data)).Cast<MoveSubOperation>().AsImmutableList() },
            _ => throw new ArgumentOutOfRangeException(nameof(operation))
        };
    }

    private static Token TransformRec(Token token, SectionData data)
    {
        Token newToken = token switch
        {
            PageNumberToken t => t with { },
            PageCountToken t => t.PageCountType switch
            {
                PageCountType.Document => t with { PageCount = data.NumPages },
                PageCountType.Section => t with { PageCount = data.SectionPages },
                _ => t
            },
            ContainerToken t => t with { ChildTokens = t.ChildTokens.Select(child => TransformRec(child, data)).AsImmutableList() },
            _ => token
        };
        if (newToken is PageNumberToken t2)
        {
            // The number comes from the page index of the token's first region plus the section
            // offset, and is null if the token has no region.
            newToken = t2 with { PageNumber = t2.Region?.Count > 0 ? t2.Region[0].PageIndex + data.PageOffset : null };
        }

        return newToken;
    }

    private record Section(List<OperationWithPart> Operations, SectionProperties? Properties);

    private record SectionData(int PageOffset, int NumPages, int? SectionPages);
}
