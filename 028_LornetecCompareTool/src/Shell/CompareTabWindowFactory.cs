using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.Ioc;
using Lornetec.Tabs.Avalonia;

namespace Lornetec.CompareTool.Shell
{
    /// <summary>
    /// Builds the window for torn-off tabs. Each is one shell window hosting one
    /// <see cref="TabsControl"/>, resolved from the container and given the default size on the
    /// screen under the cursor.
    /// </summary>
    internal sealed class CompareTabWindowFactory(IocContainer container) : ITabWindowFactory
    {
        private readonly IocContainer container = container;

        /// <summary>
        /// Called once per torn-off window. The partition is set before sizing so the new strip
        /// belongs to the drag's partition from the start.
        /// </summary>
        public TabHostWindow CreateHost(string partition)
        {
            // Resolved fresh for each call, so every torn-off tab gets its own shell window and
            // tab control rather than sharing one.
            var shell = container.Resolve<CompareShellWindow>();
            shell.Tabs.Partition = partition;
            ShellGeometry.ApplyDefaultSize(shell, ShellGeometry.CursorScreen(shell));

            return new TabHostWindow(shell, shell.Tabs);
        }

        /// <summary>
        /// Last tab gone (closed, or torn off into a drag): the window closes.
        /// </summary>
        public EmptiedResponse OnEmptied(TabsControl tabsControl, Avalonia.Controls.Window window) =>
            EmptiedResponse.CloseWindow;
    }
}
