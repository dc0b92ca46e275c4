using System.Collections.Generic;

using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
  /// <summary>
  /// Represents a diff on a bookmark.
  /// </summary>
  internal class DiffBookmark : DiffElement
  {
    private DiffBookmark(IEnumerable<IDiffElement> children, IReadOnlyXElement leftParent, IReadOnlyXElement rightParent, ChangeType changeType)
      : base(children, leftParent, rightParent, changeType, null)
    {
    }

    public static DiffBookmark From(IDifferenceAtom atom)
    {
      var leftParent = atom.LeftAtom?.Element;
      var rightParent = atom.RightAtom?.Element;

      return new DiffBookmark(null, leftParent, rightParent, atom.ChangeType);
    }

    /// <summary>
    /// Not supported, use <see cref="ToXElements" /> instead: the change type decides whether one
    /// element or none is written.
    /// </summary>
    protected override XElement ToXElement(ComparisonState state)
    {
      throw new System.NotSupportedException();
    }

    public override System.Collections.Generic.IEnumerable<XElement> ToXElements(ComparisonState state)
    {
      // Both sides are emitted when present, left first, so a matched bookmark appears twice; a
      // missing side is simply dropped rather than failing.
      return
        new List<XElement?>()
        {
          LeftParent?.Clone(),
          RightParent?.Clone(),
        }
        .WhereNotNull();
    }
  }
}
