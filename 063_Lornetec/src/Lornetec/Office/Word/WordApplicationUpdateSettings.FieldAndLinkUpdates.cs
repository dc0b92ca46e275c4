namespace Lornetec.Office.Word;

using log4net;

using Microsoft.Office.Interop.Word;


/// <summary>
///     Settings which determine whether the Word application should apply any updates 
///     to the document's fields, links or RSIDs when the document is opened or printed.
/// </summary>
internal sealed class WordApplicationUpdateSettings 
: WordApplicationSettingsBase<WordApplication>
{
   /// <summary>
   /// Each flag mirrors the Word option of the same name, read by From and written back by ApplyTo;
   /// captured values can be reapplied later to restore the user's settings.
   /// </summary>
   public bool StoreRSIDOnSave { get; set; }
   public bool UpdateFieldsAtPrint { get; set; }
   public bool UpdateFieldsWithTrackedChangesAtPrint { get; set; }
   public bool UpdateLinksAtOpen { get; set; }
   public bool UpdateLinksAtPrint { get; set; }

   /// <summary>
   ///     Creates a <see cref="WordApplicationUpdateSettings"/> object from the projected
   ///     <paramref name="application"/>'s current <see cref="Options"/>.
   /// </summary>
   public static WordApplicationUpdateSettings From(WordApplication application)
   {
      // Any option that cannot be read falls back to true, so a capture with no readable value
      // assumes Word's updating behaviour rather than suppressing it.
      Options defaultSettings = application.GetApplication().Options;
      return new WordApplicationUpdateSettings {
         StoreRSIDOnSave = Get<Options,bool>(defaultSettings, "StoreRSIDOnSave", defaultValue: true),
         UpdateFieldsAtPrint = Get<Options,bool>(defaultSettings, "UpdateFieldsAtPrint", defaultValue: true),
         UpdateFieldsWithTrackedChangesAtPrint = Get<Options,bool>(defaultSettings,
            "UpdateFieldsWithTrackedChangesAtPrint",
            defaultValue: true
         ),
         UpdateLinksAtOpen = Get<Options,bool>(defaultSettings, "UpdateLinksAtOpen", defaultValue: true),
         UpdateLinksAtPrint = Get<Options,bool>(defaultSettings, "UpdateLinksAtPrint", defaultValue: true),
      };
   }
   /// <summary>
   ///     Creates default <see cref="WordApplicationUpdateSettings"/> where all updates are
   ///     disabled.
   /// </summary>
   public static WordApplicationUpdateSettings NoUpdates()
   {
      // Used to stop Word from changing field results, links or revision IDs while a document is
      // processed, so output reflects the stored content.
      return new WordApplicationUpdateSettings {
         StoreRSIDOnSave = false,
         UpdateFieldsAtPrint = false,
         UpdateFieldsWithTrackedChangesAtPrint = false,
         UpdateLinksAtOpen = false,
         UpdateLinksAtPrint = false,
      };
   }
   /// <inheritdoc />
   public override void ApplyTo(WordApplication application)
   {
      // Options are application-wide, so applying these affects every document open in the same
      // Word instance until they are set back.
      Options options = application.GetApplication().Options;
      Set(options, "StoreRSIDOnSave", StoreRSIDOnSave);
      Set(options, "UpdateFieldsWithTrackedChangesAtPrint", UpdateFieldsWithTrackedChangesAtPrint);
      Set(options, "UpdateFieldsAtPrint", UpdateFieldsAtPrint);
      Set(options, "UpdateLinksAtOpen", UpdateLinksAtOpen);
      Set(options, "UpdateLinksAtPrint", UpdateLinksAtPrint);
   }

   /// <summary>
   ///     Returns a clone of this <see cref="WordApplicationUpdateSettings"/> instance.
   /// </summary>
   public WordApplicationUpdateSettings Clone()
      => (WordApplicationUpdateSettings) MemberwiseClone();
}
