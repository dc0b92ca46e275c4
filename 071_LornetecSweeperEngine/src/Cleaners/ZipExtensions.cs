/*
 * Exposes a ZipFile's entries as a typed sequence so that LINQ methods can be used on them.
 */
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;

namespace Lornetec.Sweeper.Engine.Cleaners {
  internal static class ZipExtensions {
    public static IEnumerable<ZipEntry> Entries(this ZipFile zf) {
      foreach (ZipEntry e in zf) {
        yield return e;
      }
    }
  }
}
