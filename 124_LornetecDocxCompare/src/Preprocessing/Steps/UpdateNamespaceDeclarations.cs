/*
 * After comparison, rewrites the namespace declarations on the root of every content part so they
 * agree with the styles part. Each root loses its xmlns attributes and mc:Ignorable, then receives
 * the set that DocxUtils merges from the styles root and a childless copy of that content root.
 * Preprocess is empty, and nothing changes without a styles part root.
 */
using System.Linq;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps
{
    internal class UpdateNamespaceDeclarations : IProcessingStep
    {
        public void Preprocess(DocxDocument document)
        {
            
        }

        public void Postprocess(DocxDocument document)
        {
            MergeStyleNamespaceIntoContentParts(document);
        }
        
        private static void MergeStyleNamespaceIntoContentParts(DocxDocument document)
        {
            var stylesPart = document.MainDocxPart.StylesPart;
            if (stylesPart?.XRoot is null) return;
            
            foreach (var contentPart in document.ContentParts)
            {
                // Order is important here. All namespaces in the content part that also exist in the
                // styles part will be overwritten with the style part declaration first.
                var newContentPartRoot = contentPart.XRoot!.CloneWithoutChildren();
                // The clone above was taken before this removal, so the merge still sees the
                // part's original declarations.
                contentPart.XRoot!.Attributes().Where(a => a.IsNamespaceDeclaration || a.Name == XNames.MC.Ignorable).Remove();
                foreach (var attribute in DocxUtils.GetMergedNamespaceDeclarations(stylesPart.XRoot, newContentPartRoot))
                {
                    // SetAttributeValue replaces an attribute of the same name, so if a name
                    // repeats in the merged list, its last value wins.
                    contentPart.XRoot!.SetAttributeValue(attribute.Name, attribute.Value);
                }
            }
        }
    }
}
