/*
 * Declares Preprocess and Postprocess hooks, each taking an HtmlDocument.
 */
namespace Lornetec.Html.Model.Processing;


internal interface IProcessingStep
{
  void Preprocess(HtmlDocument document);
  void Postprocess(HtmlDocument document);
}
