/*
 * When the config's FlattenDynamicContent flag is set, removes complex fields from the main part
 * with RemoveOptions.KeepFieldsWithoutCache, then clears remaining dynamic content across the
 * document; otherwise the document is untouched, and Postprocess never does anything.
 */
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Format;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

internal class FlattenDynamicContent(PreprocessingContext context) : IProcessingStep
{
    private readonly DocxCompareConfig _config = context.DocxCompareConfig;

    public void Preprocess(DocxDocument document)
    {
        if (!_config.FlattenDynamicContent)
        {
            return;
        }

        ComplexFieldTransformer.RemoveComplexFields(document.MainDocxPart, RemoveOptions.KeepFieldsWithoutCache);
        DynamicContentCleaner.RemoveDynamicContent(document);
    }

    public void Postprocess(DocxDocument document) { }
}
