using System;
using System.IO;
using System.Reflection;
using log4net;

namespace Lornetec.Sweeper.UI.Shell;

internal static class ShellBundleResources
{
  private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

  public const string SchemeName = "custom";
  public const string DomainName = "sweeper";

  /// <summary>
  /// CEF's resource directory: the assets folder in the base directory.
  /// </summary>
  public static string LocalFilesRoot => Path.Combine(AppContext.BaseDirectory, "assets");

  /// <summary>
  /// Resolve where the metadata bundle lives for this process. Resolution chain:
  /// <list type="number">
  ///   <item><description>
  ///     <c>custom://sweeper/index.html</c>, backed by the deployed assets folder.
  ///   </description></item>
  ///   <item><description>
  ///     <c>file://</c> source-tree fallback for dev boxes.
  ///   </description></item>
  ///   <item><description>
  ///     <c>about:blank</c> as a last resort, so the browser still initializes
  ///     but the app is visibly blank, not silently breaking.
  ///   </description></item>
  /// </list>
  /// </summary>
  public static string ResolveBundleAddress()
  {
    if (File.Exists(Path.Combine(LocalFilesRoot, "index.html")))
      return $"{SchemeName}://{DomainName}/index.html";

    // Six levels up from the base directory to reach the source tree; this only matches a
    // development build layout.
    var sourceIndex = Path.GetFullPath(Path.Combine(
      AppContext.BaseDirectory, "..", "..", "..", "..", "..", "..",
      "frontend", "packages", "metadata-bundle", "build", "index.html"));
    if (File.Exists(sourceIndex))
    {
      Log.Warn($"Falling back to source bundle via file:// — {sourceIndex}");
      return new Uri(sourceIndex).AbsoluteUri;
    }
    Log.Error("metadata-bundle index.html not found at deployed or source path; loading about:blank");
    return "about:blank";
  }
}
