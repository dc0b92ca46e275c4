using System.Text;

namespace Lornetec.Html.Compare.Comparison.RunContent;

internal static class AtomExtensions {
  /// <summary>
  /// The encoding used for atom value comparison. The same as the regular encoding,
  /// but with nbsp replaced by a regular space.
  /// </summary>
  public static char ComparisonEncoding(this IAtom atom) {
    return atom.Encoding == '\u00A0' ? ' ' : atom.Encoding;
  }

  /// <summary>
  /// One char per atom, so nbsp and space compare equal; no atoms gives an empty string.
  /// </summary>
  public static string ToComparisonString(this IEnumerable<IAtom> atoms) {
    StringBuilder b = new();

    foreach(IAtom atom in atoms) {
      b.Append(atom.ComparisonEncoding());
    }

    return b.ToString();
  }
}
