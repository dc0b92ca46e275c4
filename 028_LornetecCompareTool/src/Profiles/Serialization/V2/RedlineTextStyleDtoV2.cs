/*
 * Stores one text change style in V2 form: optional emphasis, underline and strikethrough enums
 * plus optional highlight and text colours. Each can be set only in an object initializer and is
 * held in a readonly field afterwards.
 */
using System;
using System.Drawing;

namespace Lornetec.CompareTool.Profiles.Serialization.V2;

[Serializable]
public class RedlineTextStyleDtoV2
{
    /// <summary>
    /// Each field stays null unless an initializer sets it, so a missing value stays distinct from
    /// any enum member or colour.
    /// </summary>
    private readonly TextEmphasisDtoV2? m_Emphasis;

    private readonly UnderlineStyleDtoV2? m_Underline;

    private readonly StrikethroughStyleDtoV2? m_Strikethrough;

    private readonly Color? m_HighlightColour;

    private readonly Color? m_TextColor;

    public TextEmphasisDtoV2? Emphasis
    {
        get
        {
            return m_Emphasis;
        }
        init
        {
            m_Emphasis = value;
        }
    }

    public UnderlineStyleDtoV2? Underline
    {
        get
        {
            return m_Underline;
        }
        init
        {
            m_Underline = value;
        }
    }

    public StrikethroughStyleDtoV2? Strikethrough
    {
        get
        {
            return m_Strikethrough;
        }
        init
        {
            m_Strikethrough = value;
        }
    }

    public Color? HighlightColour
    {
        get
        {
            return m_HighlightColour;
        }
        init
        {
            m_HighlightColour = value;
        }
    }

    public Color? TextColor
    {
        get
        {
            return m_TextColor;
        }
        init
        {
            m_TextColor = value;
        }
    }

    public RedlineTextStyleDtoV2()
    {
    }
}
