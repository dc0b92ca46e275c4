/*
 * Labels a DelIns operation can carry, with None as the zero default that Default and NONE also
 * name.
 */
using JetBrains.Annotations;

namespace Lornetec.Collections
{
    [PublicAPI]
    public enum DelInsLabel
    {
        None,
        RepeatingDots,
        RepeatingDashes,
        RepeatingUnderscores,
        Default = None,
        NONE = None,
        ArbitraryDelIns,
        ContentDiffDelIns,
        Del,
        DelWithRepeatChar,
        LeadersAndDashes,
        Line,
        MultiDel,
        SingleDel
    }
}
