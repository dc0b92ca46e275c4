/*
 * Records numbering details for each paragraph that has a previous or current abstract numbering
 * id, giving these sections sequential ids from 1 and exposing them read-only.
 */
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Content;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList;

internal sealed class NumberingSectionsState
{
    private readonly IList<ParagraphNumberingInfo> numberingPointers = new List<ParagraphNumberingInfo>();
    private int sectionCounter;

    public IReadOnlyList<ParagraphNumberingInfo> NumberingSections => numberingPointers.AsReadOnlyList();

    public void HandleNumberingSection(TokenId tokenId, Paragraph paragraph)
    {
        // Paragraphs with neither id are skipped and do not advance the counter, so recorded
        // sections are numbered 1, 2, 3 without gaps.
        if (paragraph.PreviousAbstractNumId.IsNullOrEmpty()
            && paragraph.CurrentAbstractNumId.IsNullOrEmpty())
            return;

        ParagraphNumberingInfo sectionInfo = new(
            SectionId: ++sectionCounter,
            TokenId: tokenId,
            PreviousValue: paragraph.PreviousNumberingValue,
            CurrentValue: paragraph.CurrentNumberingValue,
            PreviousAbstractNumId: paragraph.PreviousAbstractNumId,
            CurrentAbstractNumId: paragraph.CurrentAbstractNumId,
            PreviousNumPath: paragraph.PreviousNumPath?.FromJson<int[]>(),
            CurrentNumPath: paragraph.CurrentNumPath?.FromJson<int[]>());

        numberingPointers.Add(sectionInfo);
    }
}
