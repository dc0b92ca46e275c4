/*
 * Records, for both the left and right documents, the section type of every section properties
 * element in the main part, keyed by the element's UUID. This lets a comparison ask which kind of
 * break follows a given section in each source. UpdateEffectiveBreak stores the pair it finds in
 * PendingSectionTypes, which callers read afterwards.
 */
using Lornetec.Docx.Compare.Preprocessing;
using Lornetec.Docx.Format;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.DataStructures;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.State;

internal class SectionBreaksState
{
    private static readonly SectionType ContinuousSectionBreakType = new SectionType(SectionMark.Continuous);
    private static readonly SectionType NextPageSectionBreakType = new SectionType(SectionMark.NextPage);
    private readonly DictList<string, SectionType> _leftBreaks;
    private readonly DictList<string, SectionType> _rightBreaks;

    /// <summary>
    /// Holds the result of the latest UpdateEffectiveBreak call and is null until the first call.
    /// </summary>
    public SourceSectionTypes? PendingSectionTypes
    {
        get; private set;
    }

    public SectionBreaksState(IReadOnlyDocxDocument left, IReadOnlyDocxDocument right)
    {
        _leftBreaks = BreaksMap(left.MainDocxPart.XRoot.AssertNotNull(null, nameof(_leftBreaks)));
        _rightBreaks = BreaksMap(right.MainDocxPart.XRoot.AssertNotNull(null, nameof(_rightBreaks)));
    }

    /// <summary>
    /// A null element on one side leaves that side null in the stored pair.
    /// </summary>
    public void UpdateEffectiveBreak(Xml.IReadOnlyXElement? leftSectPr, Xml.IReadOnlyXElement? rightSectPr)
    {
        PendingSectionTypes = new SourceSectionTypes(leftSectPr is not null ? GetBreakAtNode(_leftBreaks, leftSectPr) : null, rightSectPr is not null ? GetBreakAtNode(_rightBreaks, rightSectPr) : null);
    }

    private static DictList<string, SectionType> BreaksMap(Xml.IReadOnlyXElement root)
    {
        return root.Descendants(XNames.W.sectPr).ToDictList(UuidUtils.GetUuid, p =>
        {
            Xml.IReadOnlyXElement? xElement = p.Element(XNames.W.type);
            SectionType result;
            if (xElement != null)
            {
                result = SectionType.From(xElement);
            }
            else
            {
                // A section properties element with no type child counts as a next page break.
                result = NextPageSectionBreakType;
            }
            return result;
        });
    }

    private static SectionType GetBreakAtNode(DictList<string, SectionType> breaks, Xml.IReadOnlyXElement sectPr)
    {
        // A sectPr's type describes how its own section starts, so the break that closes a section
        // takes its kind from the next entry. For example, with sectPrs A (no type) then B
        // (continuous), A yields continuous, and B, having no next entry, yields next page.
        return breaks[UuidUtils.GetUuid(sectPr)].Next?.Value ?? NextPageSectionBreakType;
    }
}
