/*
 * Holds process-wide, replaceable logic that yields the folder a file dialog opens in, defaulting
 * to the user's Documents folder until UpdateLocation replaces it.
 */
using System;

namespace Lornetec.Dms.Local;

public static class LastFileLocationProvider
{
    private static readonly Func<string> DefaultLogic = static () => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

    private static Func<string> _logic = DefaultLogic;

    public static string LastFileLocation => _logic();

    public static void UpdateLocation(Func<string> newLogic) => _logic = newLogic;

    public static void RevertToDefaultLogic() => _logic = DefaultLogic;
}
