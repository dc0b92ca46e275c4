/*
 * Reads, presets and writes back Word's prompt and alert options, so that they can be turned off
 * for a stretch of automated work and then restored. From reads DisplayAlerts from the Word
 * application object and every other field from its Options object, each by property name; if the
 * running Word does not expose a property, the given default is used instead. NoAlerts builds a
 * preset with every prompt suppressed, and ApplyTo writes each field back to the same object it
 * was read from. The strings passed in are the field names via nameof, so each field must keep the
 * exact name of its Word property.
 */
using Lib = Microsoft.Office.Interop.Word;

namespace Lornetec.Office.Word;

internal sealed class WordApplicationAlertSettings : WordApplicationSettingsBase<WordApplication>
{
    public Lib.WdAlertLevel DisplayAlerts { get; set; }
    public bool AlertIfNotDefault { get; set; }
    public bool DoNotPromptForConvert { get; set; }
    public bool PromptUpdateStyle { get; set; }
    public bool SaveNormalPrompt { get; set; }
    public bool SavePropertiesPrompt { get; set; }
    public bool WarnBeforeSavingPrintingSendingMarkup { get; set; }

    public static WordApplicationAlertSettings From(WordApplication application)
    {
        // DisplayAlerts is a property of the application object itself, while the remaining
        // prompts are properties of Options, which is why two targets are fetched.
        var wordApp = application.GetApplication();
        var options = wordApp.Options;
        // Each default applies only when the property is missing; for example, if Options has no
        // SaveNormalPrompt, the snapshot records true.
        return new WordApplicationAlertSettings {
            DisplayAlerts = Get(wordApp, nameof(DisplayAlerts), Lib.WdAlertLevel.wdAlertsAll),
            AlertIfNotDefault = Get(options, nameof(AlertIfNotDefault), true),
            DoNotPromptForConvert = Get(options, nameof(DoNotPromptForConvert), true),
            PromptUpdateStyle = Get(options, nameof(PromptUpdateStyle), true),
            SaveNormalPrompt = Get(options, nameof(SaveNormalPrompt), true),
            SavePropertiesPrompt = Get(options, nameof(SavePropertiesPrompt), true),
            WarnBeforeSavingPrintingSendingMarkup = Get(options, nameof(WarnBeforeSavingPrintingSendingMarkup), true),
        };
    }

    /// <summary>
    /// Every prompt turned off; DoNotPromptForConvert is inverted, so it is true here while the
    /// other fields are false.
    /// </summary>
    public static WordApplicationAlertSettings NoAlerts()
    {
        return new WordApplicationAlertSettings {
            DisplayAlerts = Lib.WdAlertLevel.wdAlertsNone,
            AlertIfNotDefault = false,
            DoNotPromptForConvert = true,
            PromptUpdateStyle = false,
            SaveNormalPrompt = false,
            SavePropertiesPrompt = false,
            WarnBeforeSavingPrintingSendingMarkup = false,
        };
    }

    /// <summary>
    /// FailOnError stays false for this class, so errors that escape Set here are logged by
    /// WordApplicationSettings rather than rethrown, unless the caller asks for failures.
    /// </summary>
    public override void ApplyTo(WordApplication application)
    {
        var wordApp = application.GetApplication();
        var options = wordApp.Options;

        Set(wordApp, nameof(DisplayAlerts), DisplayAlerts);
        Set(options, nameof(AlertIfNotDefault), AlertIfNotDefault);
        Set(options, nameof(DoNotPromptForConvert), DoNotPromptForConvert);
        Set(options, nameof(PromptUpdateStyle), PromptUpdateStyle);
        Set(options, nameof(SaveNormalPrompt), SaveNormalPrompt);
        Set(options, nameof(SavePropertiesPrompt), SavePropertiesPrompt);
        Set(options, nameof(WarnBeforeSavingPrintingSendingMarkup), WarnBeforeSavingPrintingSendingMarkup);
    }

    /// <summary>
    /// Every field is a bool or an enum, so the shallow copy shares nothing with the original.
    /// </summary>
    public WordApplicationAlertSettings Clone() => (WordApplicationAlertSettings) MemberwiseClone();
}
