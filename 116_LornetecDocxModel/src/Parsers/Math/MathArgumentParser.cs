/*
 * Turns one Office Math argument element into a single typed argument node. Its argPr and ctrlPr
 * children become property objects, and every other child goes back to the shared global parser as
 * content. The element's local name picks which argument subclass wraps the result. Because Parse
 * is an iterator, nothing runs until the returned sequence is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Math;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
namespace Lornetec.Docx.Model.Parsers.Math
{
  internal class MathArgumentParser : IParser
  {
    private readonly IParser globalParser;

    public MathArgumentParser(IParser globalParser)
    {
      this.globalParser = globalParser;
    }

    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
    {
      MathElementProperties argPr = new MathElementProperties(element.Element(XNames.M.argPr), XNames.M.argPr);
      MathElementProperties ctrlPr = new MathElementProperties(element.Element(XNames.M.ctrlPr), XNames.M.ctrlPr);
      // The two property children are left out here so they are not also parsed as content. This
      // query is deferred, so globalParser sees the children only when runs is enumerated.
      IEnumerable<IDocxContent> runs =
        element.Elements()
          .Where(e => !e.Name.IsAnyOf(XNames.M.argPr, XNames.M.ctrlPr))
          .SelectMany(e => globalParser.Parse(e, part));
      MathArgument result;
      // Only the local name is compared, so a "num" element becomes a MathNumerator whatever its
      // namespace.
      switch (element.Name.LocalName)
      {
        case "e":
          result = new MathArgument(runs) {ArgPr = argPr, CtrlPr = ctrlPr};
          break;
        case "num":
          result = new MathNumerator(runs) {ArgPr = argPr, CtrlPr = ctrlPr};
          break;
        case "deg":
          result = new MathDegree(runs) {ArgPr = argPr, CtrlPr = ctrlPr};
          break;
        case "den":
          result = new MathDenominator(runs) {ArgPr = argPr, CtrlPr = ctrlPr};
          break;
        case "lim":
          result = new MathLim(runs) {ArgPr = argPr, CtrlPr = ctrlPr};
          break;
        case "fName":
          result = new MathFuncName(runs) {ArgPr = argPr, CtrlPr = ctrlPr};
          break;
        case "sub":
          result = new MathSub(runs) {ArgPr = argPr, CtrlPr = ctrlPr};
          break;
        case "sup":
          result = new MathSup(runs) {ArgPr = argPr, CtrlPr = ctrlPr};
          break;
        default:
        {
          // Unlisted names fail here, when the sequence is enumerated rather than when Parse is
          // called.
          throw new ArgumentOutOfRangeException(nameof(element));
        }
      }

      yield return result;
    }
  }
}
