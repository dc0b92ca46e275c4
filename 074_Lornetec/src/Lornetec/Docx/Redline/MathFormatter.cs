/*
 * Applies redline styling to a math element with an insert or delete revision by rewriting its
 * control properties XML. The properties are taken as XML, or an empty element with the same name
 * is made. A ctrlPr and an rPr child inside it are found or created. The rPr is parsed, given the
 * redline style and stripped of underline. The new rPr replaces the old one, and then the
 * element's properties are rebuilt from the edited XML.
 */
using System;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Model;
using Lornetec.Docx.Model.Content.Math;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Redline
{
    internal sealed class MathFormatter
    {
        private readonly RedlineSettings _redlineSettings;

        public MathFormatter(RedlineSettings redlineSettings)
        {
            _redlineSettings = redlineSettings;
        }

        public void Format(StyledMathElement element)
        {
            if (element.Revision == null)
            {
                return;
            }

            RedlineTextStyle redlineStyle;
            switch (element.Revision)
            {
                case Model.Content.Revision.Delete _:
                    redlineStyle = _redlineSettings.TextDeletion;
                    break;
                case Model.Content.Revision.Insert _:
                    redlineStyle = _redlineSettings.TextInsertion;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(element));
            }

            // Clone for us to mutate, or create one if missing
            var originalMathControlProperties =
                element.Properties.ToXElement() ?? new XElement(element.Properties.Name);

            var mathControlProperties = originalMathControlProperties.GetOrCreateElementInWmlOrder(
                XNames.M.ctrlPr);
            var runProperties = mathControlProperties.GetOrCreateElementInWmlOrder(XNames.W.rPr);

            var runProperty = DocxModelInternals.ParseRunProperties(runProperties)
                .WithProperties(redlineStyle.ToRunProperties())
                .WithoutProperty<Underline>(); // Ignore inherited underline

            // Replace the existing rPr in the current w:ctrlPr with the restyled one
            runProperties.ReplaceWith(runProperty.ToXElement());
            // This runs after the replacement so the new properties read the restyled rPr, and it
            // reuses the element's own name so the element kind stays the same.
            element.Properties = new MathElementProperties(
                originalMathControlProperties, originalMathControlProperties.Name);
        }
    }
}
