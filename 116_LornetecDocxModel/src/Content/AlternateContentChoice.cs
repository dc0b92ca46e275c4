/*
 * Models one mc:Choice branch of markup-compatibility alternate content: four attribute strings
 * fixed at construction, plus child content held by the container base. Copies go through the
 * protected copy constructor, which reads the other branch's properties and elements and passes
 * them to the public constructor. SetRevision pushes a revision tag down to the children that can
 * take one. ToXElement rebuilds the mc:Choice element from the stored strings and each child's own
 * output.
 */
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// Indicates the latest versions of Microsoft Word that can read
    /// that root element.
    /// </summary>
    public partial class AlternateContentChoice : DocxContentContainer, IRevisionPropagator
    {
        #region Fields

        /// <summary>
        /// Nothing changes these after construction, so clones and serialized output carry exactly
        /// the strings that were given.
        /// </summary>
        private readonly string _Requires;
        private readonly string _Ignorable;
        private readonly string _MustUnderstand;
        private readonly string _ProcessContent;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Holds one mc:Choice branch; the four strings are kept as given and written back
        /// unchanged, so null means the attribute is left out (except Requires).
        /// </summary>
        /// <summary>
        /// Copies the four attributes and the content.
        /// </summary>
        protected AlternateContentChoice(AlternateContentChoice other)
            : this(other.Elements(), other.Requires, other.Ignorable, other.MustUnderstand, other.ProcessContent)
        {
        }

        public AlternateContentChoice(
                IEnumerable<IDocxContent> content,
                string requires, string ignorable, string mustUnderstand, string processContent)
        {
            _Requires = requires;
            _Ignorable = ignorable;
            _MustUnderstand = mustUnderstand;
            _ProcessContent = processContent;
            Add(content);
        }

        #endregion Constructors

        #region Properties

        public string Requires => _Requires;
        public string Ignorable => _Ignorable;
        public string MustUnderstand => _MustUnderstand;
        public string ProcessContent => _ProcessContent;

        #endregion Properties

        #region IRevisionPropagator

        /// <summary>
        /// Applies the tag only to direct children that implement IRevisionPropagator and leaves
        /// the others untouched. It returns this branch itself, not a copy.
        /// </summary>
        public DocxContent SetRevision(Revision tag)
        {
            var parents = Elements().OfType<IRevisionPropagator>();

            foreach (var parent in parents)
                parent.SetRevision(tag);

            return this;
        }

        #endregion IRevisionPropagator

        #region DocxContent

        public override DocxContent Clone()
        {
            return new AlternateContentChoice(this);
        }

        public override DocxContentContainer CloneWithoutChildren()
        {
            // Keeps all four attribute strings but starts with an empty child list.
            return new AlternateContentChoice(
                Array.Empty<IDocxContent>(),
                Requires, Ignorable, MustUnderstand, ProcessContent);
        }

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            // The element is built only when the sequence is enumerated. Requires is always
            // written, and XAttribute rejects a null value, so a null Requires fails at that
            // point. Children are flattened because each child may yield several elements.
            yield return new XElement(XNames.MC.Choice,
                    new XAttribute("Requires", Requires),
                    Conversions.ToAttributeIfNotNull(XNames.MC.Ignorable, Ignorable),
                    Conversions.ToAttributeIfNotNull(XNames.MC.MustUnderstand, MustUnderstand),
                    Conversions.ToAttributeIfNotNull(XNames.MC.ProcessContent, ProcessContent),
                    Elements().SelectMany(e => e.ToXElement(part)).ToArray());
        }

        #endregion DocxContent
    }
}
