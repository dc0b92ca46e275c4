using CommandLine;

namespace Lornetec.CompareTool.CommandLineOptions
{
    /// <summary>
    /// This class contains the definitions of infrequently used options.
    /// NOTE: Every option in this class should have Hidden = true.
    /// </summary>
    public class OtherDesktopOptions : ICommandLineOptions
    {
        /// <summary>
        /// Turns on extra debugging for the embedded browser component, if the startup code reads
        /// it; hidden like every option in this class.
        /// </summary>
        [Option("withCefDebug", Group = "Other", Hidden = true)]
        public bool WithCefDebug { get; init; }

        /// <summary>
        /// The default of 0 means no port was given, so callers should treat only a positive value
        /// as a request for remote debugging.
        /// </summary>
        [Option("remoteDebuggingPort", Group = "Other", Hidden = true, HelpText = "Enable CDP remote debugging on the specified port (e.g. 9222).")]
        public int RemoteDebuggingPort { get; init; }

        /// <summary>
        /// When set, indicates that another Lornetec instance initiated the launch and will exit
        /// immediately.
        /// </summary>
        [Option("restart", Group = "Other", Hidden = true,
            HelpText = "Passed by another instance of Lornetec that will soon exit.")]
        public bool Restart { get; init; }

        /// <summary>
        /// Hidden flag injected by Windows shell integration when the user has configured Lornetec to
        /// launch on Windows startup. The flag is simply a marker.
        /// </summary>
        [Option(
            "startup-windows",
            Group = "Other",
            Hidden = true,
            HelpText = "Provided by Windows when Lornetec is set to launch on start.")]
        public bool StartupWindows { get; init; }

        /// <summary>
        /// Handled headlessly by SharePointCliCommands, which ends the process before any UI is
        /// shown.
        /// </summary>
        [Option("diagnose-sharepoint",
            Group = "Other",
            Hidden = true,
            HelpText = "Dump SharePoint integration diagnostics (auth state, sync roots, counters, recent log events) as JSON and exit.")]
        public bool DiagnoseSharePoint { get; init; }

        /// <summary>
        /// A null or empty value means no resolution was asked for; any other text is passed
        /// unchanged to the resolver.
        /// </summary>
        [Option("resolve-sharepoint-url",
            Group = "Other",
            Hidden = true,
            HelpText = "Resolve the given input through the SharePoint FileResolver and print the typed result as JSON on stdout. Exits 0 on success, 1 on resolver error. Used by the E2E harness to exercise resolution paths and tenant routing without driving the UI.")]
        public string? ResolveSharePointUrl { get; init; }

        /// <summary>
        /// Carries no Option attribute, so the parser never fills it from the command line and it
        /// stays false unless set in code.
        /// </summary>
        public bool SilentStartUp { get; init; }
    }
}
