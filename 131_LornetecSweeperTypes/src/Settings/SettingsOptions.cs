/*
 * Groups setting enums; an unset field of any of them takes its first member, which is None, Warn,
 * Enabled or Left.
 */
using System.Collections.Generic;

namespace Lornetec.Sweeper.Types.Settings
{
    public enum AttachmentSummaryKind
    {
        None,
        List,
        Table
    }

    public enum MipSaveBehaviorKind
    {
        Warn,
        Block
    }

    public enum NewOutlookMode
    {
        Enabled,
        Disabled
    }

    public enum PageNumberPositionKind
    {
        Left,
        Center,
        Right
    }

}
