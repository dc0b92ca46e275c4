/*
 * Wraps one element, taken whole from the left or right document, as a leaf diff node and writes
 * it back as an unchanged copy. The change type alone decides which side is copied, or whether
 * anything is written at all. From builds the node with no children. ToXElements takes the place
 * of ToXElement because some change types produce no element.
 */
using System.Collections.Generic;

using Lornetec.Docx.Compare.State;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
  internal partial class DiffBasicTag : DiffElement
  {
    private readonly XName xName;
    public XName XName => xName;

    private DiffBasicTag(IEnumerable<IDiffElement> children, IReadOnlyXElement leftParent, IReadOnlyXElement rightParent, XName xName, ChangeType changeType)
      : base(children, leftParent, rightParent, changeType)
    {
      this.xName = xName;
    }

    public static DiffBasicTag From(
      IReadOnlyXElement leftParent,
      IReadOnlyXElement rightParent,
      ChangeType changeType,
      XName xName)
    {
      return new DiffBasicTag(null, leftParent, rightParent, xName, changeType);
    }

    /// <summary>
    /// Not supported, use <see cref="ToXElements" /> instead: the change type decides whether one
    /// element or none is written.
    /// </summary>
    protected override XElement ToXElement(ComparisonState state)
    {
      throw new System.NotSupportedException();
    }

    /// <summary>
    /// This is a lazy iterator, so an unknown change type throws InvalidCaseException only when the
    /// result is enumerated, not when this method is called.
    /// </summary>
    public override System.Collections.Generic.IEnumerable<XElement> ToXElements(ComparisonState state)
    {
      switch (ChangeType)
      {
        // Every deletion kind copies the left element, which must be present.
        case ChangeType.Delete:
        case ChangeType.Cut:
        case ChangeType.DeleteAsMatch:
          yield return LeftParent.AssertNotNull().Clone();
          break;

        // A match and every insertion kind copy the right element, so a matched tag keeps the
        // right document's version.
        case ChangeType.Match:
        case ChangeType.Insert:
        case ChangeType.Paste:
        case ChangeType.InsertAsMatch:
          yield return RightParent.AssertNotNull().Clone();
          break;

        // DeleteAsNull yields nothing, so the sequence is empty.
        case ChangeType.DeleteAsNull:
          break;

        default:
          throw new InvalidCaseException(ChangeType);
      }
    }
  }
}
