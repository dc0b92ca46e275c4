/*
 * Compares the bodies of two documents in a fixed order. It first registers "\n" as in use with
 * the shared character manager, then runs the core comparison on both bodies, then passes that
 * result to move detection and wraps it in a new document.
 */
using Lornetec.Html.Compare.Comparison;
using Lornetec.Html.Compare.Utils;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare
{
    internal static class HtmlComparer
    {
        public static HtmlDocument Compare(
            HtmlDocument leftDocument,
            HtmlDocument rightDocument,
            UniqueCharacterManager characterManager,
            HtmlCompareOptions? options = null)
        {
            characterManager.AddInUseCharacters(["\n"]);
            var htmlComparerCore = new HtmlComparerCore(characterManager, options);
            var result = htmlComparerCore.Compare(leftDocument.Body, rightDocument.Body);
            htmlComparerCore.DetectMoves(result);
            return new HtmlDocument(result);
        }
    }
}
