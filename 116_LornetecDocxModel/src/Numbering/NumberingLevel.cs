using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Numbering.Ordinals;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Chars;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Numbering;

/// <summary>
/// 
/// Member | 17.9.9 | lvl (Numbering Level)
/// 
/// This element defines a specific set of properties which shall be utilized at a given level to specify the visible
/// number appearance as well as a set common paragraph and inline text properties which shall also be applied to each
/// numbered paragraph which shares this numbering level.
/// 
/// </summary>
public sealed record NumberingLevel(
    int InstanceLevel, string TemplateCode, bool? Tentative,
    int? _start, OrdinalFormat Format, int? _levelRestart,
    string PStyle, bool? _isLegal, NumberingLevelSuffix? _suffix,
    string LevelText,
    NumPicBulletId PicBulletId, LevelLegacy Legacy, string Justification,
    ParagraphProperties ParagraphProperties, RunProperties RunProperties
)
{
    
    /// <summary>
    /// 
    /// When this element is omitted, its behavior shall be determined by the application.
    /// 
    /// 17.9.26 start (Starting Value)
    /// lvl (§17.9.9) | Member
    /// 
    /// This element specifies the starting value to be applied to the list for the numbering level to which it is
    /// applied. In the event that a new instance of this numbering level is generated as output, the value defined by
    /// this element shall be used to restart the list.
    /// 
    ///  | Attributes |
    ///  | w:val | Specifies the starting number value to be used to restart this list for this numbering level.
    /// 
    /// </summary>
    public int Start
    {
        // When start is absent this reads as 0. ToXElement writes the raw field, so a level parsed
        // without start still writes no start element, while any value set through this init,
        // including 0, is written.
        get => _start.GetValueOrDefault();
        // Setting the property always stores a value, so afterwards it can no longer be told apart
        // from an explicit start in the document.
        init => _start = value;
    }

    /// <summary>
    /// 
    /// This element specifies at which high list level this particular numbering level restarts the numbering sequence.
    /// This property is used for situations where there is a multilevel numbered list and encountering a higher list
    /// level restarts this particular numbering sequence. For example, assume that this numbering level is defining ‘c)’
    /// as a numbering format where when numbering level 0 is encountered this restarts this list back to the value 1.
    /// 
    /// 17.9.11 lvlRestart (Restart Numbering Level Symbol)
    /// 
    /// lvl (§17.9.9) | Member
    /// 
    /// This element defines the level at which to restart the numbering sequence containing of numbering symbols. This
    /// is to say that each time the specified list is encountered, the list and its associated numbers restart back to
    /// their initial values. For example, a numbering scheme which consists of a two level list and has the decimal is
    /// as both numbering levels could be restarted at 0 by setting the lvlRestart value equal to 0 to cause the list to
    /// restart its numbering scheme each time a single level is encountered.
    /// 
    /// </summary>
    public int LevelRestart
    {
        // When lvlRestart is absent, the level restarts at its own InstanceLevel. For example,
        // level 2 with no lvlRestart reports 2. Only an explicit value is written back to XML.
        get => _levelRestart ?? InstanceLevel;
        // Once a value is assigned here, it is serialized even if it equals InstanceLevel.
        init => _levelRestart = value;
    }

    /// <summary>
    /// 
    /// When this element is omitted, the value false shall be assumed, and any LevelNumber values for levels to which
    /// this numbering level will be used to display shall be displayed using the number format specified by the
    /// NumberingLevel element associated with that level.
    /// 
    /// 17.9.5 isLgl (Force Outline Number Sequence)
    /// 
    /// lvl (§17.9.9) | Member
    /// 
    /// This element specifies whether to display all the LevelNumber values used when displaying the numbering sequence
    /// for this numbering level in Arabic sequence, or using the number format specified by the numbering level to which
    /// this value applies.
    /// 
    /// </summary>
    public bool IsLegal
    {
        // An absent isLgl reads as false, but ToXElement emits isLgl only when the field was set,
        // so a missing value stays missing on a round trip.
        get => _isLegal.GetValueOrDefault();
        init => _isLegal = value;
    }

    /// <summary>
    /// 
    /// When this element is omitted, the value nothing shall be assumed, and no character shall be inserted between
    /// this numbering level’s display string (as specified by the lvlText element) and the following run content.
    /// 
    /// 17.9.29 suff (Numbering Level Suffix Character)
    /// 
    /// lvl (§17.9.9) | Member
    /// 
    /// This element specifies the trailing character to be applied after the numbering symbol to separate it from the
    /// text in the first paragraph of the numbered list. Possible characters include a single tab character, a space, or
    /// nothing.
    /// 
    /// </summary>
    public NumberingLevelSuffix Suffix
    {
        // An absent suff yields default(NumberingLevelSuffix), the enum member with value 0. The
        // XML writes suff only when the field is non-null.
        get => _suffix.GetValueOrDefault();
        // A value assigned here is always written out, even when it is the default member.
        init => _suffix = value;
    }

    #region Computed values

    /// <summary>
    /// Level Text used for rendering purpose, computed from the current values on each read.
    /// </summary>
    public string FormatString => _ComputeFormatString();

    #endregion

    /// <summary>
    /// Empty instance of type <see cref="NumberingLevel"/>.
    /// </summary>
    public static NumberingLevel Empty => new(
        InstanceLevel: 0,
        TemplateCode: null,
        Tentative: default,
        _start: 0,
        Format: OrdinalFormat.None,
        _levelRestart: default,
        PStyle: null,
        _isLegal: default,
        _suffix: default,
        LevelText: "",
        PicBulletId: null,
        Legacy: null,
        Justification: null,
        ParagraphProperties: ParagraphProperties.Empty,
        RunProperties: RunProperties.Empty
    );

    /// <summary>
    /// Converts the <see cref="NumberingLevel"/> to its XML representation.
    /// </summary>
    public XElement ToXElement() => new(XNames.W.lvl,
        new XAttribute(XNames.W.ilvl, InstanceLevel),
        Conversions.ToAttributeIfNotNull(XNames.W.tplc, TemplateCode),
        Conversions.ToStOnOff(XNames.W.tentative, Tentative),
        Conversions.ToValElementIfNotNull(XNames.W.start, _start),
        Conversions.ToValElementIfNotNull(XNames.W.numFmt, Format.ToString().ToCamelCase()),
        Conversions.ToValElementIfNotNull(XNames.W.lvlRestart, _levelRestart),
        Conversions.ToValElementIfNotNull(XNames.W.pStyle, PStyle),
        Conversions.ToCtOnOff(XNames.W.isLgl, _isLegal),
        Conversions.ToValElementIfNotNull(XNames.W.suff, _suffix?.ToString().ToCamelCase()),
        Conversions.ToValElementIfNotNull(XNames.W.lvlText, LevelText),
        Conversions.ToValElementIfNotNull(XNames.W.lvlPicBulletId, PicBulletId),
        Legacy?.ToXElement(),
        Conversions.ToValElementIfNotNull(XNames.W.lvlJc, Justification),
        ParagraphProperties.IsEmpty ? null : ParagraphProperties.ToXElement(),
        RunProperties.IsEmpty ? null : RunProperties.ToXElement()
    );


    #region Helpers


    /// <summary>
    /// Computes and returns the <see cref="FormatString"/> of the <see cref="NumberingLevel"/>.
    /// </summary>
    string _ComputeFormatString()
    {
        // Support for Symbol font custom bullet:
        // If the RunProperties includes a Symbol font configuration, the LevelText is a Window Symbol code returned as
        // a string of its char number. We need to resolve it from what is defined in LevelText into a Unicode symbol.
        if (RunProperties.TryGet(out RFonts? fonts))
        {
            // The conversion applies when either the Ascii or the HAnsi font is named Symbol. The
            // comparison is an exact, case-sensitive string match.
            if (fonts.Ascii == "Symbol" || fonts.HAnsi == "Symbol")
            {
                // LevelText holds the symbol's character code as text. If no mapping exists for
                // it, control falls through and the raw LevelText is returned.
                if (CharCode.TryGetUnicodeFromWindowSymbol(LevelText, out string? unicode))
                {
                    // Only the converted Unicode string is returned here. The LevelText stored in
                    // the record, and written by ToXElement, is left unchanged.
                    return unicode;
                }
            }
        }

        // Levels without a Symbol font, or with a code that cannot be mapped, render their
        // LevelText as is. For Empty this is the empty string.
        return LevelText;
    }

    #endregion Helpers
}

/// <summary>
/// Single Field | 17.9.9 | lvlOverride (Numbering Level Definition Override)
/// 
/// This element specifies a numbering level which shall override a definition of a given numbering level for the
/// parent numbering instance (§17.9.18) within a document.
/// </summary>
/// <seealso cref="NumberingLevelOverride"/>
public sealed record NumberingLevelOverride(int InstanceLevel, bool? Tentative, int? StartOverride, NumberingLevel? Level)
{
    /// <summary>
    /// Converts the <see cref="NumberingLevelOverride"/> to its XML representation.
    /// </summary>
    public XElement ToXElement() => new(XNames.W.lvlOverride,
        new XAttribute(XNames.W.ilvl, InstanceLevel),
        Conversions.ToStOnOff(XNames.W.tentative, Tentative),
        Conversions.ToValElementIfNotNull(XNames.W.startOverride, StartOverride),
        Level?.ToXElement()
    );
}
