using System.Collections.Generic;

using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
  /// <summary>
  /// Represents a comment reference element in a diff.
  /// </summary>
  internal class DiffCommentReference : DiffElement
  {
    private DiffCommentReference(IEnumerable<IDiffElement> children, IReadOnlyXElement leftParent, IReadOnlyXElement rightParent, ChangeType changeType)
      : base(children, leftParent, rightParent, changeType, null)
    {
    }

    public static DiffCommentReference From(IDifferenceAtom atom)
    {
      var left = atom.LeftAtom?.Element;
      var right = atom.RightAtom?.Element;

      // there should never be a match between two comments
      Assert.That(left == null ^ right == null, "comment references should never match");

      return new DiffCommentReference(null, left, right, atom.ChangeType);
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
      // Whichever single side is present is copied unchanged, with no revision markup added.
      yield return (LeftParent ?? RightParent).AssertNotNull().Clone();
    }
  }
}
