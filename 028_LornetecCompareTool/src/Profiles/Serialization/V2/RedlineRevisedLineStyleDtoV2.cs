/*
 * Stores the optional mark used for revised lines; it can be set only in an object initializer and
 * does not change afterwards.
 */
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V2;

[Serializable]
public class RedlineRevisedLineStyleDtoV2
{
    private readonly WordMarkupRevisedLineMarkDtoV2? m_Mark;

    public WordMarkupRevisedLineMarkDtoV2? Mark
    {
        get
        {
            return m_Mark;
        }
        init
        {
            m_Mark = value;
        }
    }

    public RedlineRevisedLineStyleDtoV2()
    {
    }
}
