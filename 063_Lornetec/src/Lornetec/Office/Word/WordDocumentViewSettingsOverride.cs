/*
 * Temporarily overrides a Word document's view settings: the constructor captures the current
 * view, then applies the given settings, and Dispose reapplies the captured view.
 */
namespace Lornetec.Office.Word;

using log4net;

using Microsoft.Office.Interop.Word;


internal sealed class WordDocumentViewSettingsOverride 
: System.IDisposable
{
   private static readonly ILog _log = LogManager.GetLogger(typeof(WordDocumentViewSettingsOverride));

   private readonly Document _document;
   private readonly WordDocumentViewSettings _originalSettings;

   public WordDocumentViewSettingsOverride(
      Document document,
      WordDocumentViewSettings settings
   ){
      _document = document;
      // Captured before the override is applied; otherwise Dispose would restore the new values.
      _originalSettings = WordDocumentViewSettings.From(document);
      _log.Debug("Applying Word Document settings overrides.");
      settings.ApplyTo(document);
   }
   public void Dispose()
   {
      _log.Debug("Restoring original Document settings.");
      _originalSettings.ApplyTo(_document);
   }
}
