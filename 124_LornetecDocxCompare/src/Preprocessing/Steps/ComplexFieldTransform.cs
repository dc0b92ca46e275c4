/*
 * Prepares complex fields for comparison in three ordered steps: simple fields become complex
 * ones, complex fields get wrapped, then nested duplicate fields are unnested; postprocessing only
 * unwraps them again.
 */
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
namespace Lornetec.Docx.Compare.Preprocessing.Steps;
internal class ComplexFieldTransform : IProcessingStep
{
    public void Preprocess(DocxDocument document)
    {
        ComplexFieldTransformer.TransformSimpleToComplexTypes(document);
        ComplexFieldTransformer.WrapComplexFields(document);
        ComplexFieldTransformer.UnnestNestedDuplicateFields(document);
    }

    public void Postprocess(DocxDocument document) =>
        ComplexFieldTransformer.UnwrapComplexFields(document);
}
