/*
 * Defines fixed key strings, each made by putting "Shared." in front of its own member name. Every
 * initializer is a constant interpolated string, which is allowed because nameof is itself a
 * compile-time constant. The name and the value therefore cannot drift apart: renaming a member
 * also changes the string it yields. The class has no state, methods or setup, so callers read the
 * constants directly and no call order applies.
 */
namespace Lornetec.Culture.Keys
{
    /// <summary>
    /// Holds only const fields. Because they are const, the C# compiler copies each value into
    /// every assembly that reads it. After a rename, an assembly built against the old name keeps
    /// the old string until it is rebuilt.
    /// </summary>
    public static class SharedKeys
    {
        /// <summary>
        /// Yields "Shared.Lornetec", distinct from LornetecLegal below, which yields
        /// "Shared.LornetecLegal".
        /// </summary>
        public const string Lornetec = $"Shared.{nameof(Lornetec)}";

        /// <summary>
        /// Worked example of the shared pattern: nameof(Ok) gives "Ok", so the value is
        /// "Shared.Ok". Each constant below follows this rule with its own name.
        /// </summary>
        public const string Ok = $"Shared.{nameof(Ok)}";

        public const string Auto = $"Shared.{nameof(Auto)}";

        public const string Yes = $"Shared.{nameof(Yes)}";

        public const string No = $"Shared.{nameof(No)}";

        public const string AskEachTime = $"Shared.{nameof(AskEachTime)}";

        public const string Browse = $"Shared.{nameof(Browse)}";

        public const string Upload = $"Shared.{nameof(Upload)}";

        public const string MicrosoftWord = $"Shared.{nameof(MicrosoftWord)}";

        public const string Redline = $"Shared.{nameof(Redline)}";

        /// <summary>
        /// nameof copies the identifier exactly, so this value keeps the lowercase first letter,
        /// "Shared.iManage". The casing of every key always matches the casing of its member.
        /// </summary>
        public const string iManage = $"Shared.{nameof(iManage)}";

        public const string NetDocuments = $"Shared.{nameof(NetDocuments)}";

        public const string Worldox = $"Shared.{nameof(Worldox)}";

        public const string Renvobex = $"Shared.{nameof(Renvobex)}";

        /// <summary>
        /// Renvobex and Quaritra are separate keys. Quaritra_Dialog_SignInHeader further down is a
        /// third, unrelated key, not derived from either.
        /// </summary>
        public const string Quaritra = $"Shared.{nameof(Quaritra)}";

        public const string SharePoint = $"Shared.{nameof(SharePoint)}";

        public const string Close = $"Shared.{nameof(Close)}";

        public const string Reload = $"Shared.{nameof(Reload)}";

        public const string Email = $"Shared.{nameof(Email)}";

        public const string Open = $"Shared.{nameof(Open)}";

        public const string Save = $"Shared.{nameof(Save)}";

        public const string Select = $"Shared.{nameof(Select)}";

        public const string Switch = $"Shared.{nameof(Switch)}";

        public const string Saved = $"Shared.{nameof(Saved)}";

        public const string Opened = $"Shared.{nameof(Opened)}";

        public const string Cancel = $"Shared.{nameof(Cancel)}";

        public const string Accept = $"Shared.{nameof(Accept)}";

        public const string Decline = $"Shared.{nameof(Decline)}";

        public const string Channel = $"Shared.{nameof(Channel)}";

        /// <summary>
        /// Whether the name here resolves to this constant or to the System.Action type, nameof
        /// gives the same text "Action". The value is "Shared.Action" either way.
        /// </summary>
        public const string Action = $"Shared.{nameof(Action)}";

        public const string LornetecLegal = $"Shared.{nameof(LornetecLegal)}";

        public const string DeparturesTable = $"Shared.{nameof(DeparturesTable)}";

        /// <summary>
        /// Shares its start with Save but is a separate string, "Shared.SaveAll". Nothing here
        /// relates the two.
        /// </summary>
        public const string SaveAll = $"Shared.{nameof(SaveAll)}";

        public const string Error = $"Shared.{nameof(Error)}";

        public const string Warning = $"Shared.{nameof(Warning)}";

        public const string Info = $"Shared.{nameof(Info)}";

        public const string Update = $"Shared.{nameof(Update)}";

        public const string Downgrade = $"Shared.{nameof(Downgrade)}";

        public const string Delete = $"Shared.{nameof(Delete)}";

        public const string Comparison = $"Shared.{nameof(Comparison)}";

        public const string Export = $"Shared.{nameof(Export)}";

        public const string Cloud = $"Shared.{nameof(Cloud)}";

        public const string Go = $"Shared.{nameof(Go)}";

        public const string Next = $"Shared.{nameof(Next)}";

        public const string Back = $"Shared.{nameof(Back)}";

        public const string Activate = $"Shared.{nameof(Activate)}";

        public const string Continue = $"Shared.{nameof(Continue)}";

        public const string Password = $"Shared.{nameof(Password)}";

        public const string DefaultMarker = $"Shared.{nameof(DefaultMarker)}";

        public const string Settings = $"Shared.{nameof(Settings)}";

        public const string BrowserTools = $"Shared.{nameof(BrowserTools)}";

        public const string StartComparison = $"Shared.{nameof(StartComparison)}";

        public const string Exit = $"Shared.{nameof(Exit)}";

        public const string Apply = $"Shared.{nameof(Apply)}";

        /// <summary>
        /// Underscores carry through unchanged. The value is "Shared.TabMenu_Kind_CompareSelector",
        /// a single segment after the "Shared." prefix, with no further nesting implied by the
        /// underscores.
        /// </summary>
        public const string TabMenu_Kind_CompareSelector = $"Shared.{nameof(TabMenu_Kind_CompareSelector)}";

        public const string TabMenu_Kind_DirectExport = $"Shared.{nameof(TabMenu_Kind_DirectExport)}";

        public const string TabMenu_Kind_SideBySide = $"Shared.{nameof(TabMenu_Kind_SideBySide)}";

        public const string TabMenu_Kind_CombinedTable = $"Shared.{nameof(TabMenu_Kind_CombinedTable)}";

        public const string TabMenu_ChangedPages = $"Shared.{nameof(TabMenu_ChangedPages)}";

        /// <summary>
        /// Separate from TabMenu_ChangedPages, which has no suffix. This class only supplies both
        /// strings and picks neither of them by count.
        /// </summary>
        public const string TabMenu_ChangedPages_Plural = $"Shared.{nameof(TabMenu_ChangedPages_Plural)}";

        public const string TabMenu_RestoreFailed = $"Shared.{nameof(TabMenu_RestoreFailed)}";

        public const string TabBar_NewTab = $"Shared.{nameof(TabBar_NewTab)}";

        public const string TabBar_ReopenClosedTab = $"Shared.{nameof(TabBar_ReopenClosedTab)}";

        public const string TabBar_Minimize = $"Shared.{nameof(TabBar_Minimize)}";

        public const string TabBar_Maximize = $"Shared.{nameof(TabBar_Maximize)}";

        public const string TabBar_Restore = $"Shared.{nameof(TabBar_Restore)}";

        public const string TabBar_CloseWindow = $"Shared.{nameof(TabBar_CloseWindow)}";

        public const string TabBar_CloseOtherTabs = $"Shared.{nameof(TabBar_CloseOtherTabs)}";

        public const string TabBar_CloseTabsToTheRight = $"Shared.{nameof(TabBar_CloseTabsToTheRight)}";

        /// <summary>
        /// Begins a group of keys that start with ExportAllTabs_. TabBar_ExportAllTabs further down
        /// yields "Shared.TabBar_ExportAllTabs", a distinct string with a different leading part.
        /// </summary>
        public const string ExportAllTabs_Excluded_NotAComparison = $"Shared.{nameof(ExportAllTabs_Excluded_NotAComparison)}";

        public const string ExportAllTabs_Excluded_StillComparing = $"Shared.{nameof(ExportAllTabs_Excluded_StillComparing)}";

        public const string ExportAllTabs_Excluded_UnsupportedOutput = $"Shared.{nameof(ExportAllTabs_Excluded_UnsupportedOutput)}";

        public const string ExportAllTabs_ExcludedHeader = $"Shared.{nameof(ExportAllTabs_ExcludedHeader)}";

        public const string ExportAllTabs_Title = $"Shared.{nameof(ExportAllTabs_Title)}";

        public const string TabBar_ExportAllTabs = $"Shared.{nameof(TabBar_ExportAllTabs)}";

        public const string TabMenu_OpenTabs = $"Shared.{nameof(TabMenu_OpenTabs)}";

        public const string TabMenu_RecentlyClosed = $"Shared.{nameof(TabMenu_RecentlyClosed)}";

        public const string TabMenu_NoOpenTabs = $"Shared.{nameof(TabMenu_NoOpenTabs)}";

        /// <summary>
        /// Each "...Match" key is its own string beside the key without that suffix. Here the pair
        /// is "Shared.TabMenu_NoOpenTabs" and "Shared.TabMenu_NoOpenTabsMatch".
        /// </summary>
        public const string TabMenu_NoOpenTabsMatch = $"Shared.{nameof(TabMenu_NoOpenTabsMatch)}";

        public const string TabMenu_NoRecentlyClosedTabs = $"Shared.{nameof(TabMenu_NoRecentlyClosedTabs)}";

        public const string TabMenu_NoRecentlyClosedTabsMatch = $"Shared.{nameof(TabMenu_NoRecentlyClosedTabsMatch)}";

        public const string TabMenu_SearchWatermark = $"Shared.{nameof(TabMenu_SearchWatermark)}";

        public const string TabMenu_AllTabsTooltip = $"Shared.{nameof(TabMenu_AllTabsTooltip)}";

        public const string TabBar_ScrollLeft = $"Shared.{nameof(TabBar_ScrollLeft)}";

        public const string TabBar_ScrollRight = $"Shared.{nameof(TabBar_ScrollRight)}";

        public const string TabMenu_Time_JustNow = $"Shared.{nameof(TabMenu_Time_JustNow)}";

        /// <summary>
        /// Minutes, Hours and Days each come as a plain key plus a _Singular key. For example, this
        /// one yields "Shared.TabMenu_Time_Minutes" and the next yields
        /// "Shared.TabMenu_Time_Minutes_Singular".
        /// </summary>
        public const string TabMenu_Time_Minutes = $"Shared.{nameof(TabMenu_Time_Minutes)}";

        public const string TabMenu_Time_Minutes_Singular = $"Shared.{nameof(TabMenu_Time_Minutes_Singular)}";

        public const string TabMenu_Time_Hours = $"Shared.{nameof(TabMenu_Time_Hours)}";

        public const string TabMenu_Time_Hours_Singular = $"Shared.{nameof(TabMenu_Time_Hours_Singular)}";

        public const string TabMenu_Time_Days = $"Shared.{nameof(TabMenu_Time_Days)}";

        public const string TabMenu_Time_Days_Singular = $"Shared.{nameof(TabMenu_Time_Days_Singular)}";

        /// <summary>
        /// A key's position in the class has no effect on its value. Only the member name decides
        /// the string, so this key sitting among the tab keys changes nothing.
        /// </summary>
        public const string Quaritra_Dialog_SignInHeader = $"Shared.{nameof(Quaritra_Dialog_SignInHeader)}";

        /// <summary>
        /// To add a key, repeat the same pattern with the new member name. The "Shared." prefix is
        /// written out again in each initializer, so a mistyped prefix would change only that one
        /// key. Two members cannot share a name, so the compiler rejects any duplicate key produced
        /// this way.
        /// </summary>
        public const string TabBar_RenameTab = $"Shared.{nameof(TabBar_RenameTab)}";
    }
}
