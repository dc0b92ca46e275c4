using Lornetec.Docx.Model.Ids;

namespace Lornetec.Docx.Model.Content.Custom
{
    /// <summary>
    /// Footnote reference mark added for redlines, styled like a run.
    /// </summary>
    public interface IReadOnlyRedlineFootnoteMark : IReadOnlyStyledRunContent
    {
        /// <summary>
        /// Id of the (referenced) footnote this mark is in.
        /// </summary>
        FootnoteId Id { get; }
        /// <summary>
        /// Either the auto-incremented id of the referenced footnote or the custom label to be displayed.
        /// </summary>
        string Value { get; }
    }
}
