using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Processor.AcceptorSteps
{
  internal static class ForwardSweep
  {

    internal class PassAResult
    {
      // List of elements that need to be deleted from the document
      public HashSet<XElement> ElementsToRemove;

      // SDT elements wholly contained in custom XML delete ranges
      public HashSet<XElement> SdtElementsToCollapse;

      // Elements wholly contained in custom XML move-from ranges
      public HashSet<XElement> MoveFromSdtElementsToDelete;

      public PassAResult()
      {
        ElementsToRemove = new HashSet<XElement>();
        SdtElementsToCollapse = new HashSet<XElement>();
        MoveFromSdtElementsToDelete = new HashSet<XElement>();
      }
    }

    // Revision save identifier attributes, removed from every element.
    private static readonly HashSet<XName> AttributesToZeroOut = new HashSet<XName>
    {
      W.rsid, W.rsidDel, W.rsidP, W.rsidR, W.rsidRDefault, W.rsidRPr, W.rsidSect, W.rsidTr,
    };

    private static readonly HashSet<XName> MoveFromRangeStartNames = new HashSet<XName>()
    {
      W.moveFromRangeStart,
      W.customXmlDelRangeStart,
      W.customXmlMoveFromRangeStart,
    };

    private static readonly HashSet<XName> MoveFromRangeEndNames = new HashSet<XName>()
    {
      W.moveFromRangeEnd,
      W.customXmlDelRangeEnd,
      W.customXmlMoveFromRangeEnd,
    };

    private static readonly HashSet<XName> RemovableDeleteLikeNames = new HashSet<XName>()
    {
      W.del,
      W.moveFrom,
    };

    // Run all the cleanup steps of the forward pass.
    // The preserveAcceptedComments flag moves comment references out of deleted content so that they survive the deletion.
    internal static void Run(XElement documentElement, bool preserveAcceptedComments, out PassAResult result)
    {
      result = new PassAResult();
      var rsidsToRemove = new List<XElement>();
      var fldCharState = new FldCharState();
      var deletedRuns = new HashSet<XElement>();
      var displacedParagraphs = new List<XElement>();

      // step 1
      // Remove all rsid attributes and collect the w:rsid elements, while tracking
      // fields that are partly deleted.

      // RSID - Revision Save Identifier (up to 9 characters)
      foreach (var node in documentElement.DescendantsAndSelf())
      {
        // BufferOne is applied before removing. It keeps the attribute enumeration from being
        // changed while it is being read.
        foreach (var rsid in node.Attributes().Where(a => AttributesToZeroOut.Contains(a.Name)).BufferOne())
        {
          rsid.Remove();
        }

        if (node.Name == W.rsid)
        {
          rsidsToRemove.Add(node);
        }

        CollectFieldHyperlinkState(node, fldCharState, deletedRuns, displacedParagraphs);
      }

      // We collect - but don't remove while walking the document.
      foreach (var rsidElement in rsidsToRemove)
      {
        rsidElement.Remove();
      }

      // Paragraph marks are fixed only after the walk, so the new pPr and rPr elements are not
      // visited or cached mid-traversal.
      foreach (var fromRunsToRemove in displacedParagraphs)
      {
        FixupDeletedParagraphMark(fromRunsToRemove);
      }

      // ToList is needed because ResolveAdjacentFieldChanges empties and refills paragraphs.
      // Without it the live Descendants enumeration would be changed while in use.
      foreach (var paragraphElement in documentElement.Descendants(W.p).ToList())
      {
        ResolveAdjacentFieldChanges(paragraphElement);
      }

      // This runs before the range scan and reads deletedRuns as well as w:del and w:moveFrom.
      // Runs that were just marked deleted therefore also give up their comment references.
      if (preserveAcceptedComments)
      {
        RemoveElementsExpandingComments(documentElement, deletedRuns);
      }

      // Search for the range start and end elements: w:moveFromRangeStart, w:customXmlDelRangeStart, w:customXmlMoveFromRangeStart
      // and their ends.  An element is wholly contained in a range when both its start and its end tag lie between
      // the range's start and end.  For move-from ranges every element is tracked, for custom XML delete ranges only
      // SDTs, and for custom XML move-from ranges every element apart from the range markers.
      var moveFromRanges = new Dictionary<string, RangeContents>();
      var moveFromStarted = new List<XElement>();
      var moveFromEnded = new List<XElement>();
      var customXmlDelRanges = new Dictionary<string, RangeContents>();
      var customXmlDelStarted = new List<XElement>();
      var customXmlDelEnded = new List<XElement>();
      var customXmlMoveFromRanges = new Dictionary<string, RangeContents>();
      var customXmlMoveFromStarted = new List<XElement>();
      var customXmlMoveFromEnded = new List<XElement>();

      foreach (var (element, traversalEvent) in documentElement.DescendantAndSelfTags(termination: null))
      {
        var name = element.Name;
        if (name == W.moveFromRangeStart
          && traversalEvent == TraversalEvent.Start)
        {
          var id = element.Attribute(W.id)?.Value;
          if (id != null)
          {
            // A repeated start id replaces the open range, and whatever was collected for the
            // earlier start is thrown away.
            moveFromRanges[id] = new RangeContents();
          }
        }
        else if (name == W.moveFromRangeEnd
          && traversalEvent == TraversalEvent.End)
        {
          var id = element.Attribute(W.id)?.Value;
          // An end with no matching start, or a second end for the same id, is ignored. Only
          // ranges that are closed contribute elements.
          if (id != null && moveFromRanges.TryGetValue(id, out var currentRange))
          {
            moveFromStarted.AddRange(currentRange.Started);
            moveFromEnded.AddRange(currentRange.Ended);
            moveFromRanges.Remove(id);
          }
        }
        else if (name == W.customXmlDelRangeStart
          && traversalEvent == TraversalEvent.Start)
        {
          var id = element.Attribute(W.id)?.Value;
          if (id != null)
          {
            customXmlDelRanges[id] = new RangeContents();
          }
        }
        else if (name == W.customXmlDelRangeEnd
          && traversalEvent == TraversalEvent.End)
        {
          var id = element.Attribute(W.id)?.Value;
          if (id != null && customXmlDelRanges.TryGetValue(id, out var currentRange))
          {
            customXmlDelStarted.AddRange(currentRange.Started);
            customXmlDelEnded.AddRange(currentRange.Ended);
            customXmlDelRanges.Remove(id);
          }
        }
        else if (name == W.customXmlMoveFromRangeStart
          && traversalEvent == TraversalEvent.Start)
        {
          var id = element.Attribute(W.id)?.Value;
          if (id != null)
          {
            customXmlMoveFromRanges[id] = new RangeContents();
          }
        }
        else if (name == W.customXmlMoveFromRangeEnd
          && traversalEvent == TraversalEvent.End)
        {
          var id = element.Attribute(W.id)?.Value;
          if (id != null && customXmlMoveFromRanges.TryGetValue(id, out var currentRange))
          {
            customXmlMoveFromStarted.AddRange(currentRange.Started);
            customXmlMoveFromEnded.AddRange(currentRange.Ended);
            customXmlMoveFromRanges.Remove(id);
          }
        }
        else
        {
          // Any node in a marked move-from range should be deleted when we delete the range.
          if (moveFromRanges.Count > 0
            && name != W.moveFromRangeStart
            && name != W.moveFromRangeEnd)
          {
            if (traversalEvent == TraversalEvent.Start)
            {
              foreach (var range in moveFromRanges.Values)
              {
                range.Started.Add(element);
              }
            }
            else
            {
              foreach (var range in moveFromRanges.Values)
              {
                range.Ended.Add(element);
              }
            }
          }

          if (name == W.sdt)
          {
            if (traversalEvent == TraversalEvent.Start)
            {
              foreach (var range in customXmlDelRanges.Values)
              {
                range.Started.Add(element);
              }

              foreach (var range in customXmlMoveFromRanges.Values)
              {
                range.Started.Add(element);
              }
            }
            else
            {
              foreach (var range in customXmlDelRanges.Values)
              {
                range.Ended.Add(element);
              }

              foreach (var range in customXmlMoveFromRanges.Values)
              {
                range.Ended.Add(element);
              }
            }
          }

          if (customXmlMoveFromRanges.Count > 0
            && name != W.sdt
            && name != W.moveFromRangeStart
            && name != W.moveFromRangeEnd
            && name != W.customXmlMoveFromRangeStart
            && name != W.customXmlMoveFromRangeEnd)
          {
            if (traversalEvent == TraversalEvent.Start)
            {
              foreach (var range in customXmlMoveFromRanges.Values)
              {
                range.Started.Add(element);
              }
            }
            else
            {
              foreach (var range in customXmlMoveFromRanges.Values)
              {
                range.Ended.Add(element);
              }
            }
          }
        }
      }

      // Build the output sets so that the later steps can remove the elements,
      // collapse SDTs, and clean up dangling paragraph marks.
      result.ElementsToRemove = new HashSet<XElement>(moveFromStarted.Intersect(moveFromEnded));
      result.ElementsToRemove.UnionWith(deletedRuns);
      result.SdtElementsToCollapse = new HashSet<XElement>(customXmlDelStarted.Intersect(customXmlDelEnded));
      result.MoveFromSdtElementsToDelete = new HashSet<XElement>(customXmlMoveFromStarted.Intersect(customXmlMoveFromEnded));
    }

    private static void CollectFieldHyperlinkState(
      XElement node,
      FldCharState fldCharState,
      HashSet<XElement> deletedRuns,
      List<XElement> displacedParagraphs)
    {
      // Runs and paragraphs are recorded only while a field is open, so the field's range covers
      // every run and paragraph between its begin and end characters.
      if (node.Name == W.r || node.Name == W.p)
      {
        fldCharState.CacheElement(node);
        return;
      }

      if (node.Name != W.fldChar
        || node.Parent is not { } fldCharParent)
      {
        return;
      }

      var fldCharType = node.Attribute(W.fldCharType)?.Value;
      // A begin character is not returned early. It is itself marked as deleted or kept for the
      // field it opens.
      if (fldCharType == FldCharType.Begin)
      {
        // This begins a field.  We capture the location in the tree
        // from where we might want to delete all of the elements that
        // we see up until the matching fldChar end.
        fldCharState.BeginField(fldCharParent);
      }
      else if (fldCharState.IsNotWithinField)
      {
        // A separate or end character without an open field.
        return;
      }

      // Record whether the fldChar we just found lies inside of deleted
      // content (w:del or w:moveFrom) within its paragraph.
      fldCharState.MarkFieldState(
        fldCharParent.Ancestors()
          .TakeWhile(static p => p.Name != W.p)
          .Any(static p => RemovableDeleteLikeNames.Contains(p.Name)));

      if (fldCharType != FldCharType.End)
      {
        return;
      }

      var checkElements = fldCharState.UnhandledFields();
      if (checkElements.Count == 0)
      {
        return;
      }

      // The field's field characters are partly deleted and partly kept,
      // so all of the runs that make up the field are deleted.
      deletedRuns.UnionWith(checkElements.Where(static e => e.Name == W.r));

      // The paragraphs the field spans, apart from the one holding the
      // field end, lose their paragraph marks.
      var firstP = fldCharParent.Ancestors(W.p).FirstOrDefault();
      if (firstP is null)
      {
        return;
      }

      // The paragraph holding the first cached element is included even if it was never cached
      // itself. The paragraph holding the end character keeps its mark. Only paragraphs that are
      // siblings of that paragraph are displaced, so paragraphs at another nesting level, such as
      // in table cells, are skipped.
      displacedParagraphs
        .AddRange(checkElements.Where(static e => e.Name == W.p)
        .Prepend(checkElements[0].Ancestors(W.p).First())
        .Where(p => p != firstP && p.Parent == firstP.Parent));
    }

    // Field instructions that lie between two field characters carrying the same
    // tracked change (delete or insert) are moved into that change as well.
    private static void ResolveAdjacentFieldChanges(XElement paragraphElement)
    {
      var childElements = paragraphElement.Elements().ToList();

      // Split the paragraph's children into groups wherever they switch between
      // field characters and other content.
      var fieldChangeInfos = childElements
        .Select(CreateFieldChangeInfo)
        .SplitOnChange(static ce => ce.Category == FieldCategory.FldChar)
        .ToList();

      if (!Enumerable.Range(0, fieldChangeInfos.Count)
        .Any(IsImplicitEndField))
      {
        return;
      }

      // Only the attributes are kept. Children are rebuilt from fieldChangeInfos, which still hold
      // the original elements after RemoveAll.
      var originalRuns = paragraphElement.Attributes().ToList();

      paragraphElement.RemoveAll();

      // This is lazy, but it reads only fieldChangeInfos and the detached elements, so evaluating
      // it during Add is unaffected by the cleared paragraph.
      var expandedRuns = Enumerable.Range(0, fieldChangeInfos.Count)
        .SelectMany(SplitFieldChangedElements);

      paragraphElement.Add(originalRuns);
      paragraphElement.Add(expandedRuns);

      // groupId is the fieldChangeInfos group in question.  Returns true if the
      // group is enclosed by field characters that carry the same tracked change
      // and it contains an unchanged field instruction.
      bool IsImplicitEndField(int groupId)
      {
        // The first and last groups have no field character on both sides, so they can never be
        // enclosed.
        if (groupId <= 0 || groupId >= fieldChangeInfos.Count - 1)
        {
          return false;
        }

        var delimitedField = fieldChangeInfos[groupId - 1].Last();
        var startField = fieldChangeInfos[groupId + 1].First();

        if (delimitedField.Category != FieldCategory.FldChar
          || startField.Category != FieldCategory.FldChar)
        {
          return false;
        }

        // Example: deleted begin character, plain instrText, deleted separate character. The
        // middle group is wrapped in w:del. With a deleted and an inserted neighbour, nothing
        // changes.
        if (delimitedField.Change == FieldChange.Match
          || delimitedField.Change != startField.Change)
        {
          return false;
        }

        return fieldChangeInfos[groupId].Any(IsMatchedInstruction);
      }

      // This section wraps the unchanged instructions into the change of the
      // surrounding field characters.
      IEnumerable<XElement> SplitFieldChangedElements(int groupId)
      {
        // Groups that are not enclosed are returned with their original elements unchanged.
        if (!IsImplicitEndField(groupId))
        {
          return fieldChangeInfos[groupId].Select(static finder => finder.Element);
        }

        var changeType = fieldChangeInfos[groupId - 1].Last().Change;
        var fieldChangeGroup = fieldChangeInfos[groupId];

        Assert.That(changeType != FieldChange.Match, "changeType != FieldChange.Match");

        if (changeType == FieldChange.Delete)
        {
          return fieldChangeGroup.GroupAdjacentBy(IsMatchedInstruction)
            .SelectMany(static g =>
            {
              var elements = g.Select(static ce => ce.Element);
              if (!g.Key)
              {
                return elements;
              }

              // Inside w:del, instrText must become w:delInstrText. The descendants are buffered
              // because each replacement changes the tree.
              var deleted = new XElement(W.del, elements);
              deleted.PostOrderDescendants(W.instrText, static _ => true)
                .BufferOne()
                .ForEach(ConvertToDeletedInstruction);
              return deleted.ToEnumerable();
            });
        }

        return fieldChangeGroup.GroupAdjacentBy(IsMatchedInstruction)
          .SelectMany(static g => g.Key
            ? new XElement(W.ins, g.Select(static ce => ce.Element)).ToEnumerable()
            : g.Select(static ce => ce.Element));
      }
    }

    private static FieldChangeInfo CreateFieldChangeInfo(XElement element)
    {
      FieldChange change;
      IEnumerable<XElement> contents;
      if (element.Name == W.del)
      {
        change = FieldChange.Delete;
        contents = element.Elements();
      }
      else if (element.Name == W.ins)
      {
        change = FieldChange.Insert;
        contents = element.Elements();
      }
      else
      {
        change = FieldChange.Match;
        contents = element.ToEnumerable();
      }

      contents = contents.ToList();

      // Category is decided one level below the contents. For a bare run that means the run's own
      // children, and for w:del or w:ins it means the wrapped runs' children. A run holding both
      // kinds counts as FldChar.
      var category = contents.Elements(W.fldChar).Any()
        ? FieldCategory.FldChar
        : contents.Elements(W.instrText).Any()
          ? FieldCategory.InstrText
          : FieldCategory.Other;

      return new FieldChangeInfo(element, category, change);
    }

    // Mark the paragraph mark as deleted
    private static void FixupDeletedParagraphMark(XElement paragraphElement)
    {
      var paragraphPropsElement = paragraphElement.Element(W.pPr);
      if (paragraphPropsElement == null)
      {
        paragraphPropsElement = new XElement(W.pPr);
        paragraphElement.AddFirst(paragraphPropsElement);
      }

      var runPropsElement = paragraphPropsElement.Element(W.rPr);
      if (runPropsElement == null)
      {
        runPropsElement = new XElement(W.rPr);

        // Insertion needs to happen before any "property change" markup (or the end
        // of the paragraph properties if there is none).
        var existingPropChangeElement = paragraphPropsElement.Elements()
                                        .FirstOrDefault(static e => e.Name == W.sectPr || e.Name == W.pPrChange);
        if (existingPropChangeElement != null)
        {
          existingPropChangeElement.AddBeforeSelf(runPropsElement);
        }
        else
        {
          paragraphPropsElement.Add(runPropsElement);
        }
      }

      // An existing deleted mark is not added twice when a paragraph is displaced by more than one
      // field.
      if (!runPropsElement.Elements(W.del).Any())
      {
        runPropsElement.Add(new XElement(W.del));
      }
    }

    private enum FieldCategory
    {
      Other = 0,
      FldChar = 1,
      InstrText = 2
    }

    private enum FieldChange
    {
      Match = 0,
      Delete = 1,
      Insert = 2
    }

    // A child of a paragraph with the field markup it holds and the tracked change it carries.
    private record FieldChangeInfo(XElement Element, FieldCategory Category, FieldChange Change);

    private static bool IsMatchedInstruction(FieldChangeInfo fieldChangeInfo)
    {
      return fieldChangeInfo is not null
        && fieldChangeInfo.Category == FieldCategory.InstrText
        && fieldChangeInfo.Change == FieldChange.Match;
    }

    // Converts a field instruction into a deleted field instruction.
    private static void ConvertToDeletedInstruction(XElement instrText)
    {
      Assert.That(instrText.Name == W.instrText, "instrText.Name == W.instrText");
      var nodes = instrText.Nodes().ToList();
      nodes.Remove();
      var newElement = new XElement(W.delInstrText, instrText.Attributes(), nodes);
      instrText.ReplaceWith(newElement);
    }

    private static void RemoveElementsExpandingComments(XElement document, HashSet<XElement> deletedRuns)
    {
      // ToList finishes the iterator before anything is moved. Moving elements while it still
      // traverses the tree would disturb the traversal.
      foreach ((var action, var elts) in FindRunsToExpand(document, deletedRuns).ToList())
      {
        // Each element is detached before being re-added, so Add moves it instead of copying it
        // while it is still attached.
        elts.Remove();
        action(elts);
      }
    }

    private static IEnumerable<(Action<XElement[]>, XElement[])> FindRunsToExpand(XElement document, HashSet<XElement> deletedRuns)
    {
      var commentRangePaired = 0;
      var precedingRunsToExpand = new List<XElement>();
      var displacedCommentReferences = new List<XElement>();

      foreach (var (element, traversalEvent) in document.DescendantAndSelfTags(termination: null))
      {
        var name = element.Name;
        if (traversalEvent == TraversalEvent.Start)
        {
          // The counter tracks how deeply deleted or moved-away content is nested. An element
          // being deleted counts one on its start tag and one on its end tag.
          if (MoveFromRangeStartNames.Contains(name) || IsRemovableDeleteElement(element, deletedRuns))
          {
            commentRangePaired++;
          }
          else if (name == W.commentReference && commentRangePaired > 0)
          {
            // A comment reference inside deleted content is held until the next run outside any
            // deleted content, then placed at the start of that run's content, after its run properties.
            precedingRunsToExpand.Add(element);
          }
          else if (MarkupClass.CommentReferences.Contains(name) && commentRangePaired > 0)
          {
            // Other comment markup inside deleted content is moved after the element that closes
            // the outermost deleted region.
            displacedCommentReferences.Add(element);
          }
          else if (name == W.r && commentRangePaired == 0 && precedingRunsToExpand.Count > 0)
          {
            Assert.That(displacedCommentReferences.Count == 0, "displacedRangeMarkers.Count == 0");
            yield return (es =>
            {
              var runProps = element.Element(W.rPr);
              if (runProps != null)
              {
                runProps.AddAfterSelf(es);
              }
              else
              {
                element.AddFirst(es);
              }
            }, precedingRunsToExpand.ToArray());
            precedingRunsToExpand.Clear();
          }

          continue;
        }

        // Range start and end markers are empty elements, yet only the end tag decrements the
        // counter. A start marker is counted only on its start event, so this keeps the two
        // balanced.
        if (MoveFromRangeEndNames.Contains(name))
        {
          commentRangePaired--;
          if (commentRangePaired == 0 && displacedCommentReferences.Count > 0)
          {
            yield return (es => element.AddAfterSelf(es), displacedCommentReferences.ToArray());
            displacedCommentReferences.Clear();
          }

          continue;
        }

        if (IsRemovableDeleteElement(element, deletedRuns))
        {
          commentRangePaired--;
          if (commentRangePaired == 0 && displacedCommentReferences.Count > 0)
          {
            yield return (es => element.AddAfterSelf(es), displacedCommentReferences.ToArray());
            displacedCommentReferences.Clear();
          }
        }
      }

      Assert.That(commentRangePaired == 0, "Expected deletion starts/ends to match.");
      Assert.That(displacedCommentReferences.Count == 0, "displacedRangeMarkers.Count == 0");
      // Comment references with no later surviving run are placed in a new run at the end of the
      // document's last paragraph. This assumes the document holds at least one paragraph.
      if (precedingRunsToExpand.Count > 0)
      {
        yield return (elts =>
        {
          document.Descendants(W.p)
            .Last()
            .Add(new XElement(W.r, elts));
        }, precedingRunsToExpand.ToArray());
      }
    }

    private static bool IsRemovableDeleteElement(XElement element, HashSet<XElement> deletedRuns)
    {
      if (RemovableDeleteLikeNames.Contains(element.Name) || deletedRuns.Contains(element))
      {
        return true;
      }

      // A table cell whose properties carry w:cellDel counts as deleted content, like w:del.
      return element.Name == W.tc
        && element.Element(W.tcPr)?.Element(W.cellDel) != null;
    }

    // The elements whose start and end tags were seen inside a marked range.
    private class RangeContents
    {
      public readonly List<XElement> Started;
      public readonly List<XElement> Ended;

      public RangeContents()
      {
        Started = new List<XElement>();
        Ended = new List<XElement>();
      }
    }

    // Tracks the runs and paragraphs seen while inside of (possibly nested) fields.
    private sealed class FldCharState
    {
      private readonly Stack<OpenField> openFields;
      private readonly List<XElement> cachedElements;

      public bool IsNotWithinField => openFields.Count == 0;

      public FldCharState()
      {
        openFields = new Stack<OpenField>();
        cachedElements = new List<XElement>();
      }

      public void CacheElement(XElement element)
      {
        if (!IsNotWithinField)
        {
          cachedElements.Add(element);
        }
      }

      public void BeginField(XElement fldCharParent)
      {
        if (IsNotWithinField)
        {
          cachedElements.Add(fldCharParent);
        }

        // The index points at the cached element that starts this field. For an outermost field
        // that is the begin character's parent, just added. For a nested field it is the last run
        // or paragraph cached so far, so the range includes the run holding the nested begin
        // character.
        openFields.Push(new OpenField(cachedElements.Count - 1));
      }

      public void MarkFieldState(bool isDeleted)
      {
        // Throws if no field is open. The caller calls this only after a begin character, or after
        // checking that a field is open.
        var openField = openFields.Peek();
        if (isDeleted)
        {
          openField.HasDeletedFldChar = true;
          return;
        }

        openField.HasKeptFldChar = true;
      }

      // Closes the innermost field and returns its elements if some of its
      // field characters were deleted and some were kept.
      public IReadOnlyList<XElement> UnhandledFields()
      {
        // Pops even when no fields are left to match. The caller only reaches here after checking
        // that a field is open.
        var openField = openFields.Pop();
        IReadOnlyList<XElement> fieldElements = Array.Empty<XElement>();
        // A field whose field characters all lie on the same side (all deleted or all kept) is
        // left alone. Its cached elements stay in the list so that an enclosing field can still
        // claim them.
        if (openField.HasDeletedFldChar && openField.HasKeptFldChar)
        {
          var count = cachedElements.Count - openField.StartIndex;
          fieldElements = cachedElements.GetRange(openField.StartIndex, count);
          // Removing the claimed range keeps an outer field from returning the same runs a second
          // time. That matters when an inner field and its outer field are both partly deleted.
          cachedElements.RemoveRange(openField.StartIndex, count);
        }

        // Once the outermost field closes, nothing can refer to the cache any longer. Clearing it
        // stops stale elements from leaking into the next top-level field.
        if (IsNotWithinField)
        {
          cachedElements.Clear();
        }

        return fieldElements;
      }

      private sealed class OpenField
      {
        public readonly int StartIndex;
        public bool HasDeletedFldChar;
        public bool HasKeptFldChar;

        public OpenField(int startIndex)
        {
          StartIndex = startIndex;
        }
      }
    }
  }
}
