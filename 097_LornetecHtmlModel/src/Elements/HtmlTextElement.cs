/*
 * Text leaf node holding a string value and its own change type, plus a builder that gathers
 * characters into text elements. A line break is stored as a text element whose value is the
 * single carriage-return character. Flush builds an element from the buffered characters, the
 * current attributes and the change type. It then clears all three, so each run is collected from
 * a fresh state.
 */
using System.Collections.Generic;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Model.Elements
{
    public sealed class HtmlTextElement : HtmlElement, IRunContent, IRevisable, IMoveable
    {
        public const string BreakEncoding = "\r";
        private readonly string value;
        private ChangeType changeType;

        public static HtmlTextElement CreateBreak()
        {
            return new HtmlTextElement{ Value = BreakEncoding };
        }
        
        public HtmlTextElement() : base(null) { }

        internal HtmlTextElement(Attributes attributes) : base(attributes) { }

        public required string Value
        {
            get => value;
            init => this.value = value;
        }

        /// <summary>
        /// Both clones copy the attributes and the change type. The overload taking a value keeps
        /// that revision state but replaces the text.
        /// </summary>
        public override HtmlElement Clone() =>
            new HtmlTextElement(Attributes.Clone()) { Value = Value, ChangeType = ChangeType };

        public HtmlTextElement Clone(string value) =>
            new HtmlTextElement(Attributes.Clone()) { Value = value, ChangeType = ChangeType };

        public override string ToString() => $"HtmlText(\"{Value}\")";

        public ChangeType ChangeType
        {
            get => changeType;
            set => changeType = value;
        }

        public void SetMatched() => ChangeType = ChangeType.Match;

        public void SetDeleted() => ChangeType = ChangeType.Delete;

        /// <summary>
        /// A leaf has no children, so the cascading setters do the same as the single-level ones.
        /// </summary>
        public void SetDeletedCascading() => ChangeType = ChangeType.Delete;

        public void SetInserted() => ChangeType = ChangeType.Insert;
        
        public void SetInsertedCascading() => ChangeType = ChangeType.Insert;

        /// <summary>
        /// Cut and paste map to MoveFrom and MoveTo, matching MoveableContainer.
        /// </summary>
        public void SetCut() => ChangeType = ChangeType.MoveFrom;

        public void SetPaste() => ChangeType = ChangeType.MoveTo;
    }

    public class TextElementBuilder
    {
        private readonly List<char> chars = new List<char>(100);
        public Attributes Attributes { get; set; }

        public ChangeType? ChangeType { get; set; }

        public bool HasCharacters => chars.Count != 0;

        public void Add(char c)
        {
            chars.Add(c);
        }

        public HtmlTextElement Flush()
        {
            var textElement = CreateWithCachedValues();

            ResetCachedValues();

            return textElement;
        }

        /// <summary>
        /// The change type goes through AssertHasValue, and missing attributes are replaced with a
        /// new collection rather than left null.
        /// </summary>
        private HtmlTextElement CreateWithCachedValues()
        {
            return new HtmlTextElement
            {
                Value = chars.StringConcat(),
                Attributes = Attributes ?? new Attributes(),
                ChangeType = ChangeType.AssertHasValue(),
            };
        }

        /// <summary>
        /// Clearing after every flush stops one run's characters, attributes or change type from
        /// carrying into the next.
        /// </summary>
        private void ResetCachedValues()
        {
            chars.Clear();
            Attributes = null;
            ChangeType = null;
        }
    }
}
