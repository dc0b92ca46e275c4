/*
 * Stores a redline markup scheme in V2 form: four text styles for deletions, insertions and both
 * ends of a move, four highlight styles for cell changes, and one revised-line style. Each style
 * is held in a readonly field that only an init accessor writes, so an instance is filled once
 * through an object initializer. The public From builds an instance from the working
 * RedlineSettings by calling the private From overloads, which the compiler picks by each style's
 * argument type. Enums are converted through MigrationUtils.ConvertEquivalent into their V2
 * storage enums.
 */
using Lornetec.CompareTool.Profiles.Migration;
using Lornetec.Docx.Common.Settings;
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V2;

[Serializable]
public class RedlineSettingsDtoV2
{
    /// <summary>
    /// Backing fields for the init-only properties below; the constructor assigns none of them, so
    /// each stays null until an initializer sets it.
    /// </summary>
    private readonly RedlineTextStyleDtoV2 m_TextDeletion;

    private readonly RedlineTextStyleDtoV2 m_TextInsertion;

    private readonly RedlineTextStyleDtoV2 m_TextMoveFrom;

    private readonly RedlineTextStyleDtoV2 m_TextMoveTo;

    private readonly RedlineHighlightStyleDtoV2 m_CellDelete;

    private readonly RedlineHighlightStyleDtoV2 m_CellInsert;

    private readonly RedlineHighlightStyleDtoV2 m_CellMerge;

    private readonly RedlineHighlightStyleDtoV2 m_CellSplit;

    private readonly RedlineRevisedLineStyleDtoV2 m_RevisedLine;

    public RedlineTextStyleDtoV2 TextDeletion
    {
        get
        {
            return m_TextDeletion;
        }
        init
        {
            m_TextDeletion = value;
        }
    }

    public RedlineTextStyleDtoV2 TextInsertion
    {
        get
        {
            return m_TextInsertion;
        }
        init
        {
            m_TextInsertion = value;
        }
    }

    public RedlineTextStyleDtoV2 TextMoveFrom
    {
        get
        {
            return m_TextMoveFrom;
        }
        init
        {
            m_TextMoveFrom = value;
        }
    }

    public RedlineTextStyleDtoV2 TextMoveTo
    {
        get
        {
            return m_TextMoveTo;
        }
        init
        {
            m_TextMoveTo = value;
        }
    }

    public RedlineHighlightStyleDtoV2 CellDelete
    {
        get
        {
            return m_CellDelete;
        }
        init
        {
            m_CellDelete = value;
        }
    }

    public RedlineHighlightStyleDtoV2 CellInsert
    {
        get
        {
            return m_CellInsert;
        }
        init
        {
            m_CellInsert = value;
        }
    }

    public RedlineHighlightStyleDtoV2 CellMerge
    {
        get
        {
            return m_CellMerge;
        }
        init
        {
            m_CellMerge = value;
        }
    }

    public RedlineHighlightStyleDtoV2 CellSplit
    {
        get
        {
            return m_CellSplit;
        }
        init
        {
            m_CellSplit = value;
        }
    }

    public RedlineRevisedLineStyleDtoV2 RevisedLine
    {
        get
        {
            return m_RevisedLine;
        }
        init
        {
            m_RevisedLine = value;
        }
    }

    /// <summary>
    /// An instance made with this constructor alone has every style null.
    /// </summary>
    public RedlineSettingsDtoV2()
    {
    }

    /// <summary>
    /// Storage form of a markup scheme; every style is written, so a saved profile carries full
    /// values. The reverse of DtoV2ToWorkingModelMigrator's conversion.
    /// </summary>
    public static RedlineSettingsDtoV2 From(RedlineSettings redlineSettings)
    {
        // Nine style objects are built, one per property; when redlineSettings is a null
        // reference, the first member access throws NullReferenceException.
        return new RedlineSettingsDtoV2
        {
            TextDeletion = From(redlineSettings.TextDeletion),
            TextInsertion = From(redlineSettings.TextInsertion),
            TextMoveFrom = From(redlineSettings.TextMoveFrom),
            TextMoveTo = From(redlineSettings.TextMoveTo),
            CellDelete = From(redlineSettings.CellDelete),
            CellInsert = From(redlineSettings.CellInsert),
            CellMerge = From(redlineSettings.CellMerge),
            CellSplit = From(redlineSettings.CellSplit),
            RevisedLine = From(redlineSettings.RevisedLine),
        };
    }

    /// <summary>
    /// Copies the five text style values; emphasis, underline and strikethrough change enum type
    /// through ConvertEquivalent, while both colours are assigned directly.
    /// </summary>
    private static RedlineTextStyleDtoV2 From(RedlineTextStyle style)
    {
        return new RedlineTextStyleDtoV2
        {
            Emphasis = MigrationUtils.ConvertEquivalent<TextEmphasis, TextEmphasisDtoV2>(style.Emphasis),
            Underline = MigrationUtils.ConvertEquivalent<UnderlineStyle, UnderlineStyleDtoV2>(style.Underline),
            Strikethrough = MigrationUtils.ConvertEquivalent<StrikethroughStyle, StrikethroughStyleDtoV2>(style.Strikethrough),
            HighlightColour = style.HighlightColour,
            TextColor = style.TextColor,
        };
    }

    /// <summary>
    /// A cell change style carries only its highlight colour, which is copied directly.
    /// </summary>
    private static RedlineHighlightStyleDtoV2 From(RedlineHighlightStyle style)
    {
        return new RedlineHighlightStyleDtoV2
        {
            HighlightColor = style.HighlightColor,
        };
    }

    /// <summary>
    /// A revised-line style carries only its mark, which is converted into the V2 enum.
    /// </summary>
    private static RedlineRevisedLineStyleDtoV2 From(RedlineRevisedLineStyle style)
    {
        return new RedlineRevisedLineStyleDtoV2
        {
            Mark = MigrationUtils.ConvertEquivalent<WordMarkupRevisedLineMark, WordMarkupRevisedLineMarkDtoV2>(style.Mark),
        };
    }
}
