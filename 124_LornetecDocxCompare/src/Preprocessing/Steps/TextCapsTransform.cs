/*
 * When the config asks to ignore case, hands the document to
 * StyleUtils.ReplaceCapsStyleWithUpperCaseLetters during preprocessing. With any other
 * CaseSensitivity it returns at once. The config is read from the PreprocessingContext at
 * construction, and Postprocess is empty.
 */
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;

namespace Lornetec.Docx.Compare.Preprocessing.Steps
{
    internal class TextCapsTransform : IProcessingStep
    {
        private readonly DocxCompareConfig _config;

        public TextCapsTransform(PreprocessingContext context)
        {
            _config = context.DocxCompareConfig;
        }
        
        public void Preprocess(DocxDocument document)
        {
            if (_config.CaseSensitivity != CaseSensitivity.IgnoreCase) return;
            
            StyleUtils.ReplaceCapsStyleWithUpperCaseLetters(document);
        }

        public void Postprocess(DocxDocument document)
        {
        }
    }
}
