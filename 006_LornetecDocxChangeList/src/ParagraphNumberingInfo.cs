/*
 * Records, per section and token, the previous and current numbering value, abstract numbering id
 * and number path.
 */
using Lornetec.Docx.ChangeList.Models.Tokens;

namespace Lornetec.Docx.ChangeList;

public record ParagraphNumberingInfo(int SectionId, TokenId TokenId, string PreviousValue, string CurrentValue,
    string PreviousAbstractNumId, string CurrentAbstractNumId, int[] PreviousNumPath, int[] CurrentNumPath);
