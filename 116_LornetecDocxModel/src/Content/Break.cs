/*
 * Represents a break inside a run, storing an optional break type and clear setting. It writes
 * them as a w:br element added to the run from the styled base class, then wraps that run for the
 * current revision.
 */
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    public class Break : StyledDocxRunContent<Break>
    {
        #region Fields

        private readonly BreakType? _Type;
        private readonly BreakClear? _Clear;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// With no arguments this gives a text-wrapping break with clear set to None. Passing null
        /// for either one leaves that value unset.
        /// </summary>
        public Break(BreakType? type = BreakType.TextWrapping, BreakClear? clear = BreakClear.None)
        {
            _Type = type;
            _Clear = clear;
        }

        public Break(Break other) : base(other)
        {
            _Type = other.Type;
            _Clear = other.Clear;
        }

        #endregion Constructors

        #region Properties

        public BreakType? Type => _Type;
        public BreakClear? Clear => _Clear;

        #endregion Properties

        #region DocxContent

        public override DocxContent Clone()
        {
            return new Break(this);
        }

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            var styledRun = GetStyledRun();

            // Unset values go through the same if-not-null helper as the mc:Choice attributes, so
            // w:br carries only the values that were set.
            var type = Conversions.ToAttributeIfNotNull(XNames.W.type, Type);
            var clear = Conversions.ToAttributeIfNotNull(XNames.W.clear, Clear);

            styledRun.Add(new XElement(XNames.W.br, type, clear));
            yield return styledRun.Wrap(Revision);
        }

        #endregion DocxContent

        #region String

        public override string ToString()
        {
            // For example, a null Type gives "Break " with a trailing space.
            return $"{nameof(Break)} {Type}";
        }

        #endregion
    }
}
