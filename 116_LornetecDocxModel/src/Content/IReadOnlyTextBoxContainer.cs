using System.Collections.Generic;
using Lornetec.Docx.Model.Content.Custom;

namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// DOCX content that can contain textBox contents.
    /// </summary>
    public interface IReadOnlyTextBoxContainer : IReadOnlyStyledRunContent
    {
        /// <summary>
        /// Contents of every text box this run content holds.
        /// </summary>
        IEnumerable<IReadOnlyTextBoxContent> TextBoxContents { get; }
    }
}
