using log4net;

using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Engine.Workers;

/// <summary>
/// This engine's scratch folder: created under the temp folder and held while the engine runs, removed on exit, and swept
/// on start when no other engine's folder is held.
/// </summary>
public static class EngineScratch
{
  private static readonly ILog Log = LogManager.GetLogger(typeof(EngineScratch));

  public static IDisposable Start(string tmp)
  {
    string folder = Path.Combine(tmp, $"{".engine-"}{Guid.NewGuid():N}");
    // The hold is taken before the check below, and the check leaves out this folder itself.
    IDisposable held = ScratchFolders.Hold(folder);
    // Sweeps leftover folders only when no other engine's folder is still held.
    if (!Directory.GetDirectories(tmp, ".engine-*").Where(d => d != folder).Any(ScratchFolders.IsHeld))
      ScratchFolders.Sweep(tmp, "*");
    return held;
  }

  /// <summary>Removes a folder with its entries one by one, files first, then subfolders deepest first and the folder itself last;
  /// an entry that can't be removed is skipped.</summary>
  public static void Remove(string folder)
  {
    try
    {
      if (!Directory.Exists(folder))
        return;
      // The listing is copied first, so entries are not enumerated while they are being deleted.
      foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories).ToList())
        Best(() => File.Delete(file));
      // Longer paths go first, so a subfolder goes before its parent. A folder still holding a
      // skipped entry fails to delete and is passed over.
      foreach (string dir in Directory.EnumerateDirectories(folder, "*", SearchOption.AllDirectories).OrderByDescending(d => d.Length).Append(folder).ToList())
        Best(() => Directory.Delete(dir));
    }
    catch (Exception e) when (e is IOException or UnauthorizedAccessException)
    {
    }

    // This is checked after the try, so a failed listing still logs the warning.
    if (Directory.Exists(folder))
      Log.Warn($"scratch folder {Path.GetFileName(folder)} not wholly removed; the next start sweeps it");
  }

  private static void Best(Action a)
  {
    try { a(); }
    catch (Exception e) when (e is IOException or UnauthorizedAccessException)
    {
    }
  }
}
