/*
 * Reads and writes Word's revision-markup appearance: colours and marks for deleted, inserted and
 * moved text, revised lines, and merged or split table cells. Unlike the alert and update groups,
 * From uses the Get overload that has no default, so a missing or unreadable property throws
 * rather than being replaced by a default. When WordApplicationSettings.From catches that
 * exception, Markup stays null and markup is then skipped on restore. The constructor sets
 * FailOnError, so an error escaping ApplyTo is always rethrown by WordApplicationSettings.ApplyTo,
 * whatever flag the caller passes.
 */
using Lib = Microsoft.Office.Interop.Word;

namespace Lornetec.Office.Word;

internal sealed class WordApplicationMarkupSettings : WordApplicationSettingsBase<WordApplication>
{
    public Lib.WdCellColor DeletedCellColor { get; set; }
    public Lib.WdColorIndex DeletedTextColor { get; set; }
    public Lib.WdDeletedTextMark DeletedTextMark { get; set; }
    public Lib.WdCellColor InsertedCellColor { get; set; }
    public Lib.WdColorIndex InsertedTextColor { get; set; }
    public Lib.WdInsertedTextMark InsertedTextMark { get; set; }
    public Lib.WdCellColor MergedCellColor { get; set; }
    public Lib.WdColorIndex MoveFromTextColor { get; set; }
    public Lib.WdMoveFromTextMark MoveFromTextMark { get; set; }
    public Lib.WdColorIndex MoveToTextColor { get; set; }
    public Lib.WdMoveToTextMark MoveToTextMark { get; set; }
    public Lib.WdColorIndex RevisedLinesColor { get; set; }
    public Lib.WdRevisedLinesMark RevisedLinesMark { get; set; }
    public Lib.WdCellColor SplitCellColor { get; set; }

    /// <summary>
    /// Object initializers run after the constructor, so every instance made by From also has
    /// FailOnError set to true.
    /// </summary>
    public WordApplicationMarkupSettings()
    {
        FailOnError = true;
    }

    /// <summary>
    /// The type arguments are given explicitly because, without a default value, the compiler has
    /// nothing from which to infer the enum type for each property.
    /// </summary>
    public static WordApplicationMarkupSettings From(WordApplication application)
    {
        var options = application.GetApplication().Options;

        return new WordApplicationMarkupSettings {
            DeletedCellColor = Get<Lib.Options, Lib.WdCellColor>(options, nameof(DeletedCellColor)),
            DeletedTextColor = Get<Lib.Options, Lib.WdColorIndex>(options, nameof(DeletedTextColor)),
            DeletedTextMark = Get<Lib.Options, Lib.WdDeletedTextMark>(options, nameof(DeletedTextMark)),
            InsertedCellColor = Get<Lib.Options, Lib.WdCellColor>(options, nameof(InsertedCellColor)),
            InsertedTextColor = Get<Lib.Options, Lib.WdColorIndex>(options, nameof(InsertedTextColor)),
            InsertedTextMark = Get<Lib.Options, Lib.WdInsertedTextMark>(options, nameof(InsertedTextMark)),
            MergedCellColor = Get<Lib.Options, Lib.WdCellColor>(options, nameof(MergedCellColor)),
            MoveFromTextColor = Get<Lib.Options, Lib.WdColorIndex>(options, nameof(MoveFromTextColor)),
            MoveFromTextMark = Get<Lib.Options, Lib.WdMoveFromTextMark>(options, nameof(MoveFromTextMark)),
            MoveToTextColor = Get<Lib.Options, Lib.WdColorIndex>(options, nameof(MoveToTextColor)),
            MoveToTextMark = Get<Lib.Options, Lib.WdMoveToTextMark>(options, nameof(MoveToTextMark)),
            RevisedLinesColor = Get<Lib.Options, Lib.WdColorIndex>(options, nameof(RevisedLinesColor)),
            RevisedLinesMark = Get<Lib.Options, Lib.WdRevisedLinesMark>(options, nameof(RevisedLinesMark)),
            SplitCellColor = Get<Lib.Options, Lib.WdCellColor>(options, nameof(SplitCellColor)),
        };
    }

    /// <summary>
    /// Properties are written in declaration order. Set logs and swallows access-violation,
    /// invocation and unauthorized-access errors, so only other exceptions reach the FailOnError
    /// rethrow.
    /// </summary>
    public override void ApplyTo(WordApplication application)
    {
        var options = application.GetApplication().Options;
        Set(options, nameof(DeletedCellColor), DeletedCellColor);
        Set(options, nameof(DeletedTextColor), DeletedTextColor);
        Set(options, nameof(DeletedTextMark), DeletedTextMark);
        Set(options, nameof(InsertedCellColor), InsertedCellColor);
        Set(options, nameof(InsertedTextColor), InsertedTextColor);
        Set(options, nameof(InsertedTextMark), InsertedTextMark);
        Set(options, nameof(MergedCellColor), MergedCellColor);
        Set(options, nameof(MoveFromTextColor), MoveFromTextColor);
        Set(options, nameof(MoveFromTextMark), MoveFromTextMark);
        Set(options, nameof(MoveToTextColor), MoveToTextColor);
        Set(options, nameof(MoveToTextMark), MoveToTextMark);
        Set(options, nameof(RevisedLinesColor), RevisedLinesColor);
        Set(options, nameof(RevisedLinesMark), RevisedLinesMark);
        Set(options, nameof(SplitCellColor), SplitCellColor);
    }

    /// <summary>
    /// All fields are enums, so the shallow copy shares no state with the original.
    /// </summary>
    public WordApplicationMarkupSettings Clone() => (WordApplicationMarkupSettings) MemberwiseClone();
}
