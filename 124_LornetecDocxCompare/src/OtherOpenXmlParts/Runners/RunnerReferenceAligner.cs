using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Model.Runners;

namespace Lornetec.Docx.Compare.OtherOpenXmlParts.Runners;

internal static class RunnerReferenceAligner
{
    public static IEnumerable<XElement> CompareReferences(
        IReadOnlyXElement? sectPr,
        IReadOnlyXElement? prevSectPr,
        ComparisonState state)
    {
        var headerReferences = CompareReferences(
            null == sectPr && !state.Config.CompareHeaders,
            sectPr,
            prevSectPr,
            state,
            XNames.W.headerReference,
            state.HeadersState,
            state.RevisionDocument.MainDocxPart.AddDefaultHeaderPart);

        var footerReferences = CompareReferences(
            null == sectPr && !state.Config.CompareFooters,
            sectPr,
            prevSectPr,
            state,
            XNames.W.footerReference,
            state.FootersState,
            state.RevisionDocument.MainDocxPart.AddDefaultFooterPart);

        return headerReferences.Concat(footerReferences);
    }

    private static IEnumerable<XElement> CompareReferences(
        bool isUnchangedFinalSection,
        IReadOnlyXElement? sectPr,
        IReadOnlyXElement? prevSectPr,
        ComparisonState state,
        XName referenceType,
        RunnerState runnerState,
        Func<string> defaultPartFactory)
    {
        if (isUnchangedFinalSection)
        {
            // If we're not comparing this type of header and this is the final unchanged section,
            // simply copy over the left & right references. For this we need to pretend that this
            // is the last section, but conveniently don't need to worry about nulls.
            runnerState.LeftRunnerReferences.SetLastSection(prevSectPr);
            // The left references track the previous section properties and the right track the
            // current ones, because inheritance resolves against the last section seen on each
            // side.
            runnerState.RightRunnerReferences.SetLastSection(sectPr);
            return [];
        }

        // A local iterator is used so that the shortcut above runs at once. The revision parts and
        // comparisons are made only as the result is enumerated, and the last-section update
        // happens only after full enumeration.
        return Iterator();

        IEnumerable<XElement> Iterator()
        {
            // When the documents differ, a null SectPr is treated as an empty one. This is because
            // when adding & removing sections, a trailing empty section will either be omitted or
            // included as the document has the required number of sections for headers & footers.
            var forceCopyReferences = null == sectPr || null == prevSectPr;

            foreach (var type in StringEnumeration.GetAll<RunnerType>())
            {
                var leftReference = runnerState.LeftRunnerReferences.GetEffectiveReference(type, prevSectPr);
                var rightReference = runnerState.RightRunnerReferences.GetEffectiveReference(type, sectPr);

                // Ignore references not present in either document
                if ((leftReference.Fallback && rightReference.Fallback) ||
                    (leftReference.Inherited && rightReference.Inherited) ||
                    (leftReference.Reference is null && rightReference.Reference is null))
                {
                    continue;
                }

                var id = GetRevisionId(rightReference, state, defaultPartFactory, forceCopyReferences);
                // Registering the pair here is what later causes the two parts to be compared into
                // this revision id.
                runnerState.AddReferencesToCompare(leftReference, rightReference, id);

                yield return new XElement(referenceType,
                    new XAttribute(XNames.W.type, type),
                    new XAttribute(XNames.R.id, id));
            }

            runnerState.LeftRunnerReferences.SetLastSection(prevSectPr);
            runnerState.RightRunnerReferences.SetLastSection(sectPr);
        }
    }

    private static string GetRevisionId(
        EffectiveReference right,
        ComparisonState state,
        Func<string> defaultPartFactory,
        bool forceCopyReference = false)
    {
        // Ones that inherit & reference the prev file, or have missing references need to be copied
        var copyReference = (right.Inherited || right.Fallback) || forceCopyReference;

        // Create new runner
        var revisionId = right.Reference is not null && !copyReference
            ? right.Reference
            : defaultPartFactory();

        // If the reference is to be copied then we need to copy the part now
        if (right.Reference is not null && copyReference)
        {
            var revisionRunner = state.RevisionDocument.MainDocxPart.GetPartById(revisionId);
            var rightRunner = state.RightDocument.MainDocxPart.GetPartById(right.Reference);
            // Relationships are copied too, so images and links inside the copied header or footer
            // resolve in the revision document.
            DocxUtils.CloneElementAndUpdateRelationships(
                rightRunner.XRoot!.AssertNotNull(),
                rightRunner,
                revisionRunner,
                failSilently: true);
        }

        return revisionId;
    }
}
