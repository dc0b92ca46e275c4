/*
 * Before comparison, replaces each \n or \r\n in the w:t text of every XML content part with a
 * single space; Postprocess is empty, so the replacement stays.
 */
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Docx.Schema;
using System.Text.RegularExpressions;

namespace Lornetec.Docx.Compare.Preprocessing.Steps
{
    internal class ReplaceNewLineCharacters : IProcessingStep
    {
        /// <summary>
        /// A \r\n pair becomes one space, not two, and a lone \r is left as it is.
        /// </summary>
        private static readonly Regex NewLinePattern = new Regex("\r?\n");

        public void Preprocess(DocxDocument document)
        {
            foreach (var part in document.ContentParts.Where(part => part.IsXml))
            {
                var root = part.XRoot;
                
                root?.Descendants(XNames.W.t).ForEach(text => text.Value = ReplaceNewLine(text.Value));
            }
        }
        
        public void Postprocess(DocxDocument document)
        {
        }
        
        private static string ReplaceNewLine(string value)
        {
            return NewLinePattern.Replace(value, " ");
        }
    }
}
