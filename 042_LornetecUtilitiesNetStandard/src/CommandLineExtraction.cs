namespace Lornetec.Utilities.NetStandard;

/// <summary>Takes options out of a command line before the rest of it is parsed.</summary>
public static class CommandLineExtraction
{
    /// <summary>
    /// Finds the first <paramref name="name"/> (ignoring case) followed by a value. On success
    /// <paramref name="value"/> is that value and <paramref name="remainingArgs"/> is
    /// <paramref name="args"/> without the option and its value; otherwise (option absent, or last
    /// with no value) it returns false, <paramref name="value"/> is null and
    /// <paramref name="remainingArgs"/> is <paramref name="args"/> unchanged.
    /// </summary>
    public static bool TryExtractSingleValueOption(string[] args, string name, out string? value, out string[] remainingArgs)
    {
        for (var i = 0; i < args.Length - 1; i++)
        {
            if (!string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            value = args[i + 1];
            remainingArgs = args.Take(i).Concat(args.Skip(i + 2)).ToArray();
            return true;
        }

        value = null;
        remainingArgs = args;
        return false;
    }
}
