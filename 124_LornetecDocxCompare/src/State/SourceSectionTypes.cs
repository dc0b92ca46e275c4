/*
 * Pairs the section break types found in the left and right documents.
 */
using Lornetec.Docx.Model.Styles.Properties;

namespace Lornetec.Docx.Compare.State
{
    internal sealed record SourceSectionTypes(SectionType Left, SectionType Right);
}
