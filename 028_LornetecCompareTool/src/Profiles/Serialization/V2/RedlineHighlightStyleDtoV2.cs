/*
 * Stores one optional highlight colour for a cell change style; the value can be set only in an
 * object initializer, and the object does not change after that.
 */
using System;
using System.Drawing;

namespace Lornetec.CompareTool.Profiles.Serialization.V2;

[Serializable]
public class RedlineHighlightStyleDtoV2
{
    private readonly Color? m_HighlightColor;

    public Color? HighlightColor
    {
        get
        {
            return m_HighlightColor;
        }
        init
        {
            m_HighlightColor = value;
        }
    }

    public RedlineHighlightStyleDtoV2()
    {
    }
}
