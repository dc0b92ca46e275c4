/*
 * Static entry points that parse raw XML elements into model objects: run properties go through
 * the style property parser, and math goes through DocxContentParser followed by merging of
 * adjacent math text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Model.Runners;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model
{
  /// <summary>
  /// Unstable DocxModel public API.
  /// All of these APIs are likely to be removed once there is a proper DocxModel public API.
  /// </summary>
  [SuppressMessage("ReSharper", "UnusedMember.Global", Justification = "These are public, but we don't want anyone to use them, we just need them temporarily")]
  public static class DocxModelInternals
  {
    public static RunProperties? ParseRunProperties(IReadOnlyXElement rPr) => StylePropertyContainerParser.ParseRunProperties(rPr).Properties;
    /// <summary>
    /// After consecutive math text with the same style and revision is merged, parsing must leave
    /// exactly one item; Single throws otherwise, and the cast throws if that item is not an OMath.
    /// </summary>
    public static OMath? ParseMath(IReadOnlyXElement oMath, IModelPartContext part) => (OMath)new DocxContentParser().Parse(oMath, part).Cast<IParagraphContent>().MergeConsecutiveMathTextWithSameStyleAndRevision().Single();
    /// <summary>
    /// Same pipeline as ParseMath, but the single remaining item must be an OMathParagraph.
    /// </summary>
    public static OMathParagraph? ParseMathParagraph(IReadOnlyXElement oMathParagraph, IModelPartContext part) => (OMathParagraph)new DocxContentParser().Parse(oMathParagraph, part).Cast<IParagraphContent>().MergeConsecutiveMathTextWithSameStyleAndRevision().Single();
  }

}
