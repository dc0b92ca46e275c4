using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Lornetec.Bind.UI.Shell;

/// <summary>The shell's command line.</summary>
public sealed record BindShellOptions(
    int RemoteDebuggingPort = 0,
    bool StartScreen = false,
    string StoreRoot = null,
    string DocumentsDir = null,
    bool DmsStandIn = false,
    bool AdminEditor = false,
    string Region = null,
    bool Demo = false,
    bool RestartWait = false,
    bool DialogsStandIn = false,
    bool LicenceStandIn = false)
{
    //The command line protocol between the shell and its processes; a typo here is a
    //silent option that stops working, so it names the options once, here, not at every
    //call site.
    public const string RemoteDebuggingPortOption = "--remoteDebuggingPort";
    public const string StartOption = "--start";
    public const string StoreRootOption = "--store-root";
    public const string DocumentsDirOption = "--documents-dir";
    public const string DmsOption = "--dms";
    public const string AdminEditorOption = "--admin-editor";
    public const string RegionOption = "--region";
    public const string DemoOption = "--demo";
    public const string RestartOption = "--restart";
    public const string DialogsOption = "--dialogs";
    public const string LicenceOption = "--licence";

    //The options that take a value; their value is not a launch file.
    private static readonly string[] ValuedOptions = { RemoteDebuggingPortOption, StoreRootOption, DocumentsDirOption, DmsOption, RegionOption, DialogsOption, LicenceOption };

    /// <summary>A suffix for process instance scopes: empty for the install root, short
    /// hash of the path otherwise. Two installs in different folders get different
    /// scopes.</summary>
    public string InstanceScope => StoreRoot is null
        ? string.Empty
        : "." + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
            Path.TrimEndingDirectorySeparator(StoreRoot).ToUpperInvariant())))[..16];

    public static BindShellOptions Parse(string[] args)
    {
        // NumberStyles.None rejects signs, spaces and separators. A missing, malformed or
        // overflowing value leaves the port at 0, which means no remote debugging.
        int.TryParse(Value(args, RemoteDebuggingPortOption), NumberStyles.None,
            CultureInfo.InvariantCulture, out var port);
        return new BindShellOptions(
            RemoteDebuggingPort: port,
            StartScreen: Has(args, StartOption),
            StoreRoot: FullPath(Value(args, StoreRootOption)),
            DocumentsDir: FullPath(Value(args, DocumentsDirOption)),
            DmsStandIn: StandIn(args, DmsOption),
            AdminEditor: Has(args, AdminEditorOption),
            Region: Value(args, RegionOption) is { Length: > 0 } region ? region : null,
            Demo: Has(args, DemoOption),
            RestartWait: Has(args, RestartOption),
            DialogsStandIn: StandIn(args, DialogsOption),
            LicenceStandIn: StandIn(args, LicenceOption));
    }

    /// <summary>A flag option, present or not.</summary>
    private static bool Has(string[] args, string option) =>
        Array.Exists(args, a => string.Equals(a, option, StringComparison.OrdinalIgnoreCase));

    /// <summary>An "--x standin" option, any other value is the real thing.</summary>
    private static bool StandIn(string[] args, string option) =>
        string.Equals(Value(args, option), "standin", StringComparison.OrdinalIgnoreCase);

    /// <summary>The command's file-looking arguments, as full paths: what Explorer and the
    /// "Open with" verbs hand us.</summary>
    public static IReadOnlyList<string> LaunchFiles(string[] args)
    {
        var files = new List<string>();
        for (var i = 0; i < args.Length; i++)
        {
            // The next argument is always consumed as the option's value, even if it looks like a
            // file or another option, so it is never opened.
            if (Array.Exists(ValuedOptions, o => string.Equals(o, args[i], StringComparison.OrdinalIgnoreCase)))
            {
                i++; //skip the value too
            }
            else if (!args[i].StartsWith("--", StringComparison.Ordinal)
                && !string.IsNullOrWhiteSpace(args[i]))
            {
                // Relative paths resolve against the current directory of the launching process,
                // so they must be made full before they are passed on.
                files.Add(Path.GetFullPath(args[i]));
            }
        }
        return files;
    }

    /// <summary>
    /// A blank path becomes null. A null StoreRoot means the install root and an empty instance
    /// scope.
    /// </summary>
    private static string FullPath(string path) =>
        string.IsNullOrWhiteSpace(path) ? null : Path.GetFullPath(path);

    /// <summary>
    /// Only the first occurrence counts. An option given as the last argument has no value and
    /// yields null.
    /// </summary>
    private static string Value(string[] args, string option)
    {
        var index = Array.FindIndex(args, a => string.Equals(a, option, StringComparison.OrdinalIgnoreCase));
        return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
    }
}
