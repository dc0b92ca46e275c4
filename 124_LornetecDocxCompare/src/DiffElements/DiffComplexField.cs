/*
 * Writes a complex field diff node out as XML by one of three paths, chosen by change type. For a
 * match, only the two content sections are compared through XElementComparer, and the result
 * replaces the content inside a copy of the right field. For an insert or delete, the whole field
 * is rebuilt. Instruction and content children pass through XElementInserter or XElementDeleter,
 * and each begin, separate and end marker child is wrapped in an insertion or deletion carrying
 * the configured revision attributes. ComplexFieldTransformer then reassembles the parts. Each
 * result carries a change type attribute naming its path, and the comparison state supplies the
 * left, right and revision parts.
 */
using System.Linq;

using Lornetec.Docx.Compare.Diff;
using Lornetec.Docx.Compare.Preprocessing;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Compare.DiffElements
{
  /// <summary>
  /// Represents a complex field element in a diff.
  /// </summary>
  internal class DiffComplexField : DiffElement
  {
    private DiffComplexField(System.Collections.Generic.IEnumerable<IDiffElement> children, IReadOnlyXElement leftParent, IReadOnlyXElement rightParent, ChangeType changeType)
      : base(children, leftParent, rightParent, changeType, null)
    {
    }

    /// <summary>
    /// Children are left null, because the field's structure is read from the parent elements when
    /// the node is written.
    /// </summary>
    public static DiffComplexField From(IReadOnlyXElement leftParent, IReadOnlyXElement rightParent, ChangeType changeType) =>
      new DiffComplexField(null, leftParent, rightParent, changeType);

    /// <summary>
    /// Match needs both parents, Insert only the right and Delete only the left, and AssertNotNull
    /// enforces this. Any other change type, such as Cut or Paste, throws.
    /// </summary>
    protected override XElement ToXElement(ComparisonState state)
    {
      switch (ChangeType)
      {
        case ChangeType.Match:
          return CompareComplexFields(LeftParent.AssertNotNull(), RightParent.AssertNotNull(), state);
        case ChangeType.Insert:
          return InsertComplexField(RightParent.AssertNotNull(), state);
        case ChangeType.Delete:
          return DeleteComplexField(LeftParent.AssertNotNull(), state);
        default:
          throw new InvalidCaseException(ChangeType);
      }
    }

    /// <summary>
    /// Public and static, so a field can be marked deleted without a diff node. The field must hold
    /// instructions, content, begin and end elements; the separate element must exist but may be
    /// empty.
    /// </summary>
    public static XElement DeleteComplexField(IReadOnlyXElement field, ComparisonState state)
    {
      Assert.That(field.Name == DR.complexField, "expected a complex field");

      // Deleted content belongs to the left document, so the left part goes to the deleter along
      // with the revision part.
      var part = state.PartContext.LeftPart.AssertNotNull();
      var revisionPart = state.PartContext.RevisionPart;

      var instructions = field.Element(DR.complexFieldInstructions).AssertNotNull();
      var newInstructions = new XElement(DR.complexFieldInstructions, XElementDeleter.DeleteChildren(instructions, part, revisionPart, state).ToArray());

      var contents = field.Element(DR.complexFieldContent).AssertNotNull();
      var newContents = new XElement(DR.complexFieldContent, XElementDeleter.DeleteChildren(contents, part, revisionPart, state).ToArray());

      // For deletes, the single child of each marker is taken, whether a run or hidden text.
      var begin = field.Element(DR.complexFieldBegin).AssertNotNull().Elements().Single();
      // Single throws unless the begin marker holds exactly one child, and that child is placed
      // whole inside the deletion.
      var newBegin = new XElement(W.del, state.ConfigHelper.GetRevisionAttributes(), begin);

      // A separate marker with no child gives a null newSep, which is handed to
      // AssembleComplexField as is.
      var sep = field.Element(DR.complexFieldSeparate).AssertNotNull().Elements().FirstOrDefault();
      var newSep = sep is null ? null : new XElement(W.del, state.ConfigHelper.GetRevisionAttributes(), sep);

      var end = field.Element(DR.complexFieldEnd).AssertNotNull().Elements().Single();
      var newEnd = new XElement(W.del, state.ConfigHelper.GetRevisionAttributes(), end);

      // The attribute value is the enum name, here "Delete".
      var changeType = new XAttribute(DR.changeType, ChangeType.Delete.ToString());

      return ComplexFieldTransformer.AssembleComplexField(newInstructions, newContents, newBegin, newSep, newEnd, changeType);
    }

    /// <summary>
    /// Mirrors DeleteComplexField with the right part and insertion wrappers. It also asserts that
    /// each marker child is a run or hidden text, which the delete path does not check.
    /// </summary>
    public static XElement InsertComplexField(IReadOnlyXElement field, ComparisonState state)
    {
      Assert.That(field.Name == DR.complexField, "expected a complex field");

      var part = state.PartContext.RightPart.AssertNotNull();
      var revisionPart = state.PartContext.RevisionPart;

      var instructions = field.Element(DR.complexFieldInstructions).AssertNotNull();
      var newInstructions = new XElement(DR.complexFieldInstructions, XElementInserter.InsertChildren(instructions, part, revisionPart, state).ToArray());

      var contents = field.Element(DR.complexFieldContent).AssertNotNull();
      var newContents = new XElement(DR.complexFieldContent, XElementInserter.InsertChildren(contents, part, revisionPart, state).ToArray());

      var begin = field.Element(DR.complexFieldBegin).AssertNotNull().Elements().Single();
      Assert.That(begin.Name.IsAnyOf(W.r, DR.hiddenText), "beginTag.Name.IsAnyOf(W.r, DR.hiddenText)");
      var newBegin = new XElement(W.ins, state.ConfigHelper.GetRevisionAttributes(), begin);

      var sep = field.Element(DR.complexFieldSeparate).AssertNotNull().Elements().FirstOrDefault();
      Assert.That(sep is null || sep.Name.IsAnyOf(W.r, DR.hiddenText), "sepTag is null || sepTag.Name.IsAnyOf(W.r, DR.hiddenText)");
      var newSep = sep is null ? null : new XElement(W.ins, state.ConfigHelper.GetRevisionAttributes(), sep);

      var end = field.Element(DR.complexFieldEnd).AssertNotNull().Elements().Single();
      Assert.That(end.Name.IsAnyOf(W.r, DR.hiddenText), "endTag.Name.IsAnyOf(W.r, DR.hiddenText)");
      var newEnd = new XElement(W.ins, state.ConfigHelper.GetRevisionAttributes(), end);

      var changeType = new XAttribute(DR.changeType, ChangeType.Insert.ToString());

      return ComplexFieldTransformer.AssembleComplexField(newInstructions, newContents, newBegin, newSep, newEnd, changeType);
    }

    /// <summary>
    /// Only the content sections are compared; the instructions are not examined, and the right
    /// field's instructions are the ones kept.
    /// </summary>
    private static XElement CompareComplexFields(IReadOnlyXElement left, IReadOnlyXElement right, ComparisonState state)
    {
      Assert.That(left.Name == DR.complexField, "expected a complex field");
      Assert.That(right.Name == DR.complexField, "expected a complex field");

      var leftContents = left.Element(DR.complexFieldContent).AssertNotNull();
      var rightContents = right.Element(DR.complexFieldContent).AssertNotNull();

      var combined = XElementComparer.Compare(leftContents, rightContents, state.PartContext.LeftPart.AssertNotNull(), state.PartContext.RightPart.AssertNotNull(), state.PartContext.RevisionPart, state);

      // The null-forgiving operator relies on the clone keeping the content element that was
      // already asserted present in the right field.
      var newComplexField = right.Clone();
      newComplexField.Element(DR.complexFieldContent)!.ReplaceWith(combined);

      // Tags the result as a match, in the same way the insert and delete paths tag theirs.
      newComplexField.Add(new XAttribute(DR.changeType, ChangeType.Match.ToString()));

      return newComplexField;
    }
  }
}
