namespace Lornetec.Office.Word;

using Lornetec.Docx.Common.Settings;

using log4net;

using Microsoft.Office.Interop.Word;

using System;

/// <summary>
///     Represents view settings that apply to a specific document.
/// </summary>
internal sealed class WordDocumentViewSettings
      : WordApplicationSettingsBase<Document>
{
   /// <summary>
   /// ApplyTo logs failures here instead of throwing, so a view that cannot be changed never aborts
   /// the caller.
   /// </summary>
   private static readonly ILog _log = LogManager.GetLogger(typeof(WordDocumentViewSettings));

   /// <summary>
   ///     The revisions mode to use in the view. If no value is supplied, the current existing
   ///     value will be used.
   /// </summary>
   public WdRevisionsMode? RevisionsMode { get; init; }
   /// <summary>
   ///     The width type to use for revision balloons in this view. If no value is supplied,
   ///     the current existing value will be used.
   /// </summary>
   public WdRevisionsBalloonWidthType? RevisionsBalloonWidthType { get; init; }
   /// <summary>
   ///     The width to use for revision balloons in this view. If no value is supplied,
   ///     the current existing value will be used.
   /// </summary>
   public float? RevisionsBalloonWidth { get; init; }

   /// <summary>
   ///     Creates a <see cref="WordDocumentViewSettings"/> object from the
   ///     <paramref name="document"/>'s current view.
   /// </summary>
   public static WordDocumentViewSettings From(Document document)
   {
      // Reads the active window's view; each value that cannot be read is left as null so ApplyTo
      // keeps Word's existing value for it.
      View view = document.ActiveWindow.View;
      return new WordDocumentViewSettings {
         RevisionsMode = Get<View,WdRevisionsMode>(view, "RevisionsMode"),
         RevisionsBalloonWidth = Get<View,float?>(view, "RevisionsBalloonWidth"),
         RevisionsBalloonWidthType = Get<View,WdRevisionsBalloonWidthType>(view, "RevisionsBalloonWidthType"),
      };
   }
   /// <summary>
   ///     Creates default <see cref="WordDocumentViewSettings"/> for use in PDF conversion.
   /// </summary>
   public static WordDocumentViewSettings ForPdfConversion(
      OfficeToPdfConversionOptions? conversionOptions
   ){
      // With no options or no redline settings, the defaults supply the balloon width.
      RedlineSettings redline = conversionOptions?.RedlineSettings ?? RedlineSettings.Default;
      // Inline revisions keep tracked changes in the text flow for the PDF, and the width type is
      // fixed to points so the supplied width is read as points.
      return new() {
         RevisionsBalloonWidth = redline.RevisionsBalloonWidth,
         RevisionsMode = WdRevisionsMode.wdInLineRevisions,
         RevisionsBalloonWidthType = WdRevisionsBalloonWidthType.wdBalloonWidthPoints,
      };
   }

   /// <inheritdoc />
   public override void ApplyTo(Document document)
   {
      try {
         View view = document.ActiveWindow.View;
         // Every setting is tried in order inside one try block, so a failure on one setting skips
         // those after it and leaves the view partly changed.
         Set(view, "RevisionsMode", RevisionsMode);
         // A null width is skipped, so Word keeps its current balloon width instead of being sent
         // an empty value.
         if (RevisionsBalloonWidth.HasValue) {
            Set(view, "RevisionsBalloonWidth", RevisionsBalloonWidth);
         }
         Set(view, "RevisionsBalloonWidthType", RevisionsBalloonWidthType);
      }
      catch (Exception ex) {
         _log.Error("Error processing Word document view settings", ex);
      }
   }
}
