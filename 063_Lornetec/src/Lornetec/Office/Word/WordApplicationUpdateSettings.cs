/*
 * Reads, presets and writes back Word options that change documents or settings automatically:
 * index autocomplete, change tracking, style updates, move detection in comparisons, and
 * RevisedPropertiesFileLocation. All five are read from and written to the Options object by name,
 * so field names must match Word's property names. A missing property falls back to a default when
 * read, and NoUpdates gives the preset with everything off.
 */
using Lib = Microsoft.Office.Interop.Word;

namespace Lornetec.Office.Word;

internal sealed class WordApplicationUpdateSettings : WordApplicationSettingsBase<WordApplication>
{
    public bool AutoCompleteIndexUpdate { get; set; }
    public bool AutomaticChangeTracking { get; set; }
    public bool AutomaticStyleUpdate { get; set; }
    public Lib.WdCompareMoves CompareMoves { get; set; }
    public bool RevisedPropertiesFileLocation { get; set; }

    /// <summary>
    /// Defaults are used only for properties the running Word lacks; for example, a missing
    /// CompareMoves is recorded as wdCompareMoveBlocks.
    /// </summary>
    public static WordApplicationUpdateSettings From(WordApplication application)
    {
        var options = application.GetApplication().Options;
        return new WordApplicationUpdateSettings {
            AutoCompleteIndexUpdate = Get(options, nameof(AutoCompleteIndexUpdate), true),
            AutomaticChangeTracking = Get(options, nameof(AutomaticChangeTracking), true),
            AutomaticStyleUpdate = Get(options, nameof(AutomaticStyleUpdate), true),
            CompareMoves = Get(options, nameof(CompareMoves), Lib.WdCompareMoves.wdCompareMoveBlocks),
            RevisedPropertiesFileLocation = Get(options, nameof(RevisedPropertiesFileLocation), true),
        };
    }

    /// <summary>
    /// CompareMoves is an enum rather than a bool, so it is switched off with wdCompareMoveOff
    /// instead of false.
    /// </summary>
    public static WordApplicationUpdateSettings NoUpdates()
    {
        return new WordApplicationUpdateSettings {
            AutoCompleteIndexUpdate = false,
            AutomaticChangeTracking = false,
            AutomaticStyleUpdate = false,
            CompareMoves = Lib.WdCompareMoves.wdCompareMoveOff,
            RevisedPropertiesFileLocation = false,
        };
    }

    /// <summary>
    /// FailOnError is false here, so an error escaping these writes is logged by
    /// WordApplicationSettings unless the caller asks for failures.
    /// </summary>
    public override void ApplyTo(WordApplication application)
    {
        var options = application.GetApplication().Options;
        Set(options, nameof(AutoCompleteIndexUpdate), AutoCompleteIndexUpdate);
        Set(options, nameof(AutomaticChangeTracking), AutomaticChangeTracking);
        Set(options, nameof(AutomaticStyleUpdate), AutomaticStyleUpdate);
        Set(options, nameof(CompareMoves), CompareMoves);
        Set(options, nameof(RevisedPropertiesFileLocation), RevisedPropertiesFileLocation);
    }

    /// <summary>
    /// The fields are bools and one enum, so the shallow copy is fully independent of the original.
    /// </summary>
    public WordApplicationUpdateSettings Clone() => (WordApplicationUpdateSettings) MemberwiseClone();
}
