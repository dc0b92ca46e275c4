namespace Lornetec.CompareTool.Shell
{
    /// <summary>
    /// The steps of closing the shell: a veto is reported; otherwise the tabs are disposed, their
    /// disposal awaited, and the window parked and closed.
    /// </summary>
    internal static class ShellCloseSequence
    {
        /// <summary>
        /// Resolves the next step of the shell close.
        /// </summary>
        public static ShellCloseStep Next(bool vetoed, bool tabsDisposed, bool disposingTabs) =>
            vetoed ? ShellCloseStep.ReportVetoed :
            !tabsDisposed && !disposingTabs ? ShellCloseStep.DisposeTabs :
            !tabsDisposed ? ShellCloseStep.AwaitDisposal :
            ShellCloseStep.ParkAndClose;

        /// <summary>
        /// Whether a survivor should take focus once the closing window is parked: only when the
        /// closing window was active, the close was not awaited, and the survivor isn't minimized.
        /// </summary>
        public static bool HandsFocusOver(bool wasActive, bool closeAwaited, bool survivorMinimized) =>
            wasActive && !closeAwaited && !survivorMinimized;
    }
}
