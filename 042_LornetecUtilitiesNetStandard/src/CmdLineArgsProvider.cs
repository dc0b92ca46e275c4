namespace Lornetec.Utilities.NetStandard;

/// <summary>Reads named options from the program's command line.</summary>
public static class CmdLineArgsProvider
{
    /// <summary>
    /// The value of the option <paramref name="name"/>: "--name=value" gives "value", "--name value" gives "value",
    /// a bare "--name" gives "", and an absent option gives null.
    /// </summary>
    public static string? ArgByName(string name)
    {
        var args = Environment.GetCommandLineArgs();
        for (var i = 1; i < args.Length; i++)
        {
            if (args[i] == name)
            {
                return i + 1 < args.Length && !args[i + 1].StartsWith("-", StringComparison.Ordinal) ? args[i + 1] : string.Empty;
            }

            if (args[i].StartsWith(name + "=", StringComparison.Ordinal))
            {
                return args[i].Substring(name.Length + 1);
            }
        }

        return null;
    }
}
