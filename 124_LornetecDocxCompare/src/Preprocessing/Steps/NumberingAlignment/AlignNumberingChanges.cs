/*
 * After processing, pairs the previous and current list numbering of changed paragraphs and
 * rewrites ids so that lists whose levels compare as equivalent share one definition. Postprocess
 * gathers previous/current numPr pairs once, then runs two passes that both use AlignIndividually
 * to pick one-to-one id mappings. The first pass redirects abstract numbering references in a
 * cloned numbering part and drops the replaced abstractNum elements. The second pass, run after
 * the numbering part has been replaced, rewrites numId values in paragraphs and removes property
 * revisions left with no difference.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Schema.XNames;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps.NumberingAlignment;

internal class AlignNumberingChanges : IProcessingStep
{
    /// <summary>
    /// Only read by AlignIndividually, which hands it to NumberingLevelComparer.
    /// </summary>
    private readonly DocxCompareConfig _config;

    public AlignNumberingChanges(PreprocessingContext context)
    {
        _config = context.DocxCompareConfig;
    }

    /// <summary>
    /// Nothing is done before processing; all alignment happens in Postprocess.
    /// </summary>
    public void Preprocess(DocxDocument document)
    {
    }

    public void Postprocess(DocxDocument document)
    {
        var numPrPairs = GetNumPrPairs(document).ToList();

        // Order matters: the abstract-level pass replaces the numbering part before the numId pass
        // creates its mapper, and the numId pass keeps only pairs whose abstract ids match.
        AlignByReferenceValues(numPrPairs, document);
        AlignByEffectiveValues(numPrPairs, document);
    }

    /// <summary>
    /// Yields one pair per numbered paragraph, previous side first. A paragraph qualifies if it has
    /// a recorded pPrChange, or if its mark is neither inserted nor deleted; the latter gets
    /// identical sides. Pairs with a missing numId or numId "0" on either side are dropped.
    /// </summary>
    private static IEnumerable<NumPrPair> GetNumPrPairs(DocxDocument document)
    {
        return document.MainDocxPart.XRoot!.Descendants(W.p)
            .Select(para => new
            {
                para,
                pPr = para.Element(W.pPr)
            })
            .Where(a => a.pPr is not null)
            .Select(a => new
            {
                a.para,
                a.pPr,
                prevPpr = a.pPr!.Element(W.pPrChange)?.Element(W.pPr)
            })
            .Where(a => a.prevPpr is not null || IsNonNumberingChange(a.para))
            .Select(a => new {
                a.para,
                a.pPr,
                a.prevPpr,
                currNumPr = GetEffectiveNumPr(a.pPr!, document)
            })
            .Where(a => a.currNumPr?.NumId is not null && a.currNumPr.NumId != "0")
            .Select(a => new
            {
                a.para,
                a.pPr,
                a.prevPpr,
                a.currNumPr,
                prevNumPr = a.prevPpr is not null ? ParagraphProperties.From(a.prevPpr).GetValueOrDefault<NumPr>() : a.currNumPr
            })
            .Where(a => a.prevNumPr?.NumId is not null && a.prevNumPr.NumId != "0")
            .Select(a => new NumPrPair(a.prevNumPr!, a.currNumPr!))
            ;
    }

    /// <summary>
    /// Resolves numPr through the style cache on the paragraph (the pPr's parent), so numbering
    /// inherited from a style counts on the current side; the previous side is read from the
    /// recorded pPr alone.
    /// </summary>
    private static NumPr? GetEffectiveNumPr(IReadOnlyXElement pPr, DocxDocument document)
    {
        return document.MainDocxPart.EffectiveStyleDefinitionsCache
            .GetEffectiveParagraphProperties(pPr.Parent!)
            .GetValueOrDefault<NumPr>();
    }

    /// <summary>
    /// True when the paragraph mark has neither w:del nor w:ins, including when it has no rPr at
    /// all.
    /// </summary>
    private static bool IsNonNumberingChange(IReadOnlyXElement para)
    {
        var rPr = para
            .Element(W.pPr)?
            .Element(W.rPr);
        return rPr?.Element(W.del) is null && rPr?.Element(W.ins) is null;
    }

    private void AlignByReferenceValues(List<NumPrPair> numPrPairs, DocxDocument document)
    {
        var mapper = new NumPrPairMapper(document);
        var abstractIdPairs = numPrPairs.Select(mapper.ToAbstractIdPair).ToList();
        // Keyed the same way as the candidates, so AlignIndividually can look up every candidate's
        // level pairs.
        var levels = numPrPairs.GroupBy(mapper.ToAbstractIdPair, mapper.ToLevelPair)
            .ToDictionary(g => g.Key, g => g.Distinct().ToList());
        var levelProvider = new AbstractNumberingLevelProvider(document);

        AlignByLevel(
                AlignIndividually(abstractIdPairs, levels, levelProvider),
                document
            );
    }

    private void AlignByEffectiveValues(List<NumPrPair> numPrPairs, DocxDocument document)
    {
        var mapper = new NumPrPairMapper(document);
        var numIdPairs = numPrPairs.Select(mapper.ToNumIdPair)
            .Where(numIds => {
                var abstractNumIds = mapper.ToAbstractIdPair(numIds);
                return abstractNumIds.Left == abstractNumIds.Right;
            })
            .ToList()
            ;
        var levels = numPrPairs.GroupBy(mapper.ToNumIdPair, mapper.ToLevelPair)
            .ToDictionary(g => g.Key, g => g.Distinct().ToList());
        var levelProvider = new EffectNumberingLevelProvider(document);

        AlignByNumberingLevel(
                AlignIndividually(numIdPairs, levels, levelProvider),
                document
            );
    }

    /// <summary>
    /// Picks a one-to-one mapping from Left ids to Right ids, most frequent pairs first, accepting
    /// a pair only if each of its level pairs is equivalent. It yields lazily, so the comparisons
    /// run as the caller's ToDictionary enumerates it.
    /// </summary>
    private IEnumerable<IdPair> AlignIndividually(
        IEnumerable<IdPair> candidates,
        Dictionary<IdPair, List<LevelPair>> alignedLevels,
        ILevelProvider levelProvider
    )
    {
        var comparer = new NumberingLevelComparer(levelProvider, _config);
        var candidatesOccurrences = candidates.GroupBy(p => p).ToDictionary(g => g.Key, g => g.Count());
        var rightIds = candidatesOccurrences.Keys.Select(k => k.Right).ToHashSet();
        // Any id that is a Left somewhere and a Right somewhere is blocked from the start, so
        // mappings never chain; an unchanged paragraph's pair (X,X) blocks X this way.
        var resultIds = candidatesOccurrences.Keys.Where(p => rightIds.Contains(p.Left)).Select(p => p.Left).ToHashSet();
        var most_frequent_candidates = candidatesOccurrences.OrderByDescending(kvp => kvp.Value).Select(kvp => kvp.Key).ToList();        
        
        foreach (var pair in most_frequent_candidates)
        {
            // Example: (A,B) seen three times and (C,B) once; (A,B) is taken first, then (C,B) is
            // skipped because B is used. Keeping ids unique also keeps the caller's ToDictionary
            // from getting duplicate keys.
            if (resultIds.Contains(pair.Left) || resultIds.Contains(pair.Right))
                continue;
            if (!alignedLevels[pair].All(lvlPair => comparer.AreEquivalent(pair, lvlPair)))
                continue;

            resultIds.Add(pair.Left);
            resultIds.Add(pair.Right);
            yield return pair;
        }
    }

    private static void AlignByLevel(IEnumerable<IdPair> idPairs, DocxDocument document)
    {
        var numberingPart = document.MainDocxPart.NumberingDefinitionsPart;

        // Do nothing if the document target does not have
        // numbering definitions part, because in such case
        // we assume that no list items are present.
        if (null == numberingPart?.XRoot)
            return;

        var alignments = idPairs.ToDictionary(p => p.Left, p => p.Right);

        // Do nothing if the aligned {numId,abstractNumId} mapping
        // is empty, because there is nothing to be applied.
        if (alignments.Count == 0)
            return;

        // Edits a clone and stores it back at the end; ToArray below snapshots elements so removal
        // does not disturb enumeration.
        var numbering = numberingPart.XRoot.Clone();

        // align references from unique <w:num> elements
        foreach (var numElem in numbering.Descendants(W.num).ToArray())
        {
            var abstractNumId = numElem.Element(W.abstractNumId)?.Attribute(W.val);
            if (
                    abstractNumId?.Value is not null &&
                    alignments.TryGetValue(abstractNumId.Value, out var aligned)
                )
            {
                // Redirects the num from the previous abstract definition (Left) to the aligned
                // current one (Right).
                abstractNumId.SetValue(aligned);
            }
        }

        // NOTE: Although <w:abstractNum> is represented by mapping
        //       type, its element is kept in the numbering XML part
        //       because of maintaining indenation of list level items.
        //       Hence, it is safe to remove all obsolete elements from
        //       document to minimize cross-referencing.

        // remove obsolete <w:abstractNum> elements
        foreach (var abstractNumElem in numbering.Descendants(W.abstractNum).ToArray())
        {
            var abstractNumId = abstractNumElem.Attribute(W.abstractNumId)?.Value;
            if (
                abstractNumId is not null &&
                alignments.ContainsKey(abstractNumId)
            )
            {
                // After the loop above no num in this part references a Left abstract id.
                abstractNumElem.Remove();
            }
        }

        document.MainDocxPart.AddOrReplaceNumberingDefinitionsPart(numbering);
    }

    private static void AlignByNumberingLevel(IEnumerable<IdPair> idPairs, DocxDocument document)
    {
        var alignments = idPairs.ToDictionary(p => p.Left, p => p.Right);
        
        // Descendants includes pPr elements nested in pPrChange, so previous and current
        // properties are both rewritten; only a direct numPr/numId is read.
        foreach (var pPr in document.MainDocxPart.XRoot!.Descendants(W.pPr).ToArray())
        {
            var numId = pPr.Element(W.numPr)?.Element(W.numId)?.Attribute(W.val);
            if (numId is not null && alignments.TryGetValue(numId.Value, out var aligned))
            {
                numId.SetValue(aligned);

                // remove trivial revision item
                var parent = pPr.Parent!;
                // A pPr inside pPrChange holds the previous properties; once its numId is
                // rewritten it is compared with the enclosing pPr.
                if (parent.Name == W.pPrChange)
                {
                    // Precondition: a pPrChange sits directly inside a pPr.
                    Assert.That(parent.Parent!.Name == W.pPr, "parent.Parent!.Name == W.pPr");
                    var prevPPr = ParagraphProperties.From(parent.Parent!);
                    var currPPr = ParagraphProperties.From(pPr);

                    // If the only difference was the numId just aligned, the revision is now empty
                    // and the whole pPrChange is dropped.
                    if (prevPPr == currPPr)
                    {
                        parent.Remove();
                    }
                }
            }
        }
    }
}
