using System.IO;
using System.Runtime.InteropServices;

namespace Lornetec.CompareTool.Recent;

public static class ShortcutExtensions
{
    /// <summary>
    /// The target path of a Windows shortcut (.lnk), read through the Windows Script Host shell;
    /// null for other files, a shortcut without a target or one that cannot be read.
    /// </summary>
    public static string? GetTargetFilePath(this string shortcutPath)
    {
        if (!string.Equals(Path.GetExtension(shortcutPath), ".lnk", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        var shellType = Type.GetTypeFromProgID("WScript.Shell");
        if (shellType == null)
        {
            return null;
        }

        dynamic shell = Activator.CreateInstance(shellType)!;
        try
        {
            string target = shell.CreateShortcut(shortcutPath).TargetPath;
            return string.IsNullOrEmpty(target) ? null : target;
        }
        catch (COMException)
        {
            return null;
        }
        finally
        {
            Marshal.FinalReleaseComObject(shell);
        }
    }
}
