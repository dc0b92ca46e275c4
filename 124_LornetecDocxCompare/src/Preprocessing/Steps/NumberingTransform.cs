/*
 * Carries list numbering through the comparison when bullets and numbering are compared.
 * Preprocess computes numbering per content part, tags inline numbering elements with attributes,
 * and prepends a numbering element to each numbered paragraph in every flow container. Postprocess
 * later reads back and removes those elements (at most two per paragraph after comparison), merges
 * them into one left/right difference, and rewrites numPr in pPr and pPrChange so the paragraph
 * shows the compared numbering. Postprocess depends on the elements Preprocess adds, so Preprocess
 * must run first on the same document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Numbering;
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

/// Computes numbering for all paragraphs in the document before top-level -> body splitting is done.
internal class NumberingTransform : IProcessingStep {
  private readonly DocxCompareConfig _docxCompareConfig;
  private readonly DocxCompareConfigHelper _docxCompareConfigHelper;

  public NumberingTransform(PreprocessingContext context) {
    _docxCompareConfig = context.DocxCompareConfig;
    _docxCompareConfigHelper = context.GetConfigHelper();
  }

  public void Preprocess(DocxDocument document) {
    if (!_docxCompareConfig.CompareBulletsAndNumbering) {
      return;
    }

    foreach (DocxPart docxPart in document.ContentParts) {
      PreprocessDocumentPart(docxPart, document);
    }
  }

  public void Postprocess(DocxDocument document) {
    if (!_docxCompareConfig.CompareBulletsAndNumbering) {
      return;
    }
    // The main part's style cache resolves effective properties for paragraphs in every content
    // part.
    EffectiveStyleDefinitionsCache styleCache = document.MainDocxPart.EffectiveStyleDefinitionsCache;
    IEnumerable<XElement> paragraphs = document.ContentParts
      .Select(p => p.XRoot)
      .WhereNotNull()
      .SelectMany(r => r.Descendants(XNames.W.p));

    // Materialized first because SetNumbering edits each paragraph, which would disturb a lazy
    // descendant walk.
    var paragraphsList = paragraphs.ToList();
    foreach (XElement paragraph in paragraphsList) {
      SetNumbering(paragraph, styleCache);
    }
  }

  private void PreprocessDocumentPart(
    DocxPart docxPart,
    DocxDocument document) {

    var styleCache = document.MainDocxPart.EffectiveStyleDefinitionsCache;
    // Listed once because the events are read twice, for block and inline numbering.
    var numberingEvents = NumberingUtils.GetNumberingEvents(docxPart, document).ToList();
    // ToDictionary throws if two non-inline events refer to the same element.
    Dictionary<IReadOnlyXElement, NumberingInstance> valueByParagraph = numberingEvents
      .Where(e => !e.IsInline)
      .ToDictionary(e => e.Element, e => e.Numbering);
    foreach (NumberingEvent numEvent
             in numberingEvents.Where(e => e.IsInline)) {
      // Inline numbering elements get their values as attributes here, since they are not
      // paragraphs in the lookup below.
      AddNumberingInfoToRuns((XElement)numEvent.Element, numEvent.Numbering);
    }

    // A part without a root still had its inline elements tagged above; only the paragraph pass is
    // skipped.
    if (docxPart.XRoot is not { } xRootElem) {
      return;
    }

    foreach (XElement flowContainer in xRootElem.DescendantFlowContainers()) {
      ProcessFlowContainer(flowContainer, valueByParagraph, styleCache);
    }
  }

  /// <summary>
  /// Missing values are written as empty strings, so all three attributes are present on every
  /// tagged element.
  /// </summary>
  private static void AddNumberingInfoToRuns(
    XElement inlineNumberingClone, NumberingInstance numEvent) {
    inlineNumberingClone.Add(
      new XAttribute(DR.numberingValue, numEvent.Value ?? string.Empty),
      new XAttribute(DR.abstractNumId, numEvent.AbstractNumId ?? string.Empty),
      new XAttribute(DR.numPath, numEvent.NumPath ?? string.Empty));
  }

  /// <summary>
  /// Walks paragraphs in flow order, keeping one flag: whether the last paragraph not both vanished
  /// and hidden was vanished. Example: a vanished but visible numbered paragraph keeps its value
  /// and sets the flag; the next numbered paragraph then gets a null value, and the flag resets if
  /// that paragraph is not vanished.
  /// </summary>
  private void ProcessFlowContainer(
    XElement flowContainer, Dictionary<IReadOnlyXElement, NumberingInstance> numberings,
    EffectiveStyleDefinitionsCache styleCache) {
    // Starts false, so the first paragraph in a container keeps its numbering value.
    bool prevWasVanished = false;

    foreach (XElement p in flowContainer.ParagraphsInFlow().BufferOne()) {
      bool isVanished = IsVanished(p, styleCache);
      bool isHidden = IsHidden(p);
      bool prevVanishedAndHidden = isVanished && isHidden;
      if (numberings.TryGetValue(p, out var numbering)
          && numbering.Value != null) {
        // Despite its name, this flag describes the current paragraph.
        if (prevVanishedAndHidden) {
          // Prevent matching hidden paragraphs by changing this
          // one slightly such that it's not quite an exact match.
          p.ReplaceWith(
            () => new XElement(DR.hiddenParagraph, p));
          // The with expression makes a copy, so the dictionary entry keeps its value.
          numbering = numbering with { Value = null };
        } else if (prevWasVanished) {
          numbering = numbering with { Value = null };
        }

        // Added as the first child of the paragraph, which stays inside the hiddenParagraph
        // wrapper when one was added.
        p.AddFirst(numbering.ToXElement());
      }

      // Vanished-and-hidden paragraphs leave the flag untouched, so they do not break the chain
      // between their neighbours.
      if (!prevVanishedAndHidden) {
        prevWasVanished = isVanished;
      }
    }
  }

  /// <summary>
  /// leftNumPr is the effective numbering of the current pPr and rightNumPr that of the pPrChange
  /// pPr. The merged difference gives the compared left and right numbering. Deleted and inserted
  /// paragraphs get a marked paragraph mark and their side's numbering in pPr. Matched paragraphs
  /// get right numbering in pPr and left numbering in pPrChange, each written only where it differs
  /// from what is already in effect.
  /// </summary>
  private void SetNumbering(
    XElement paragraph, EffectiveStyleDefinitionsCache styleCache) {
    var (leftNumPr, rightNumPr) = GetNumPrBeforeAndAfter(paragraph, styleCache);

    var pgMarkerChangeType = GetChangeType(paragraph, DR.pgMarkerChangeType);
    var paragraphChangeType = GetChangeType(paragraph, DR.changeType);
    var numDiff = GetNumberingDifference(paragraph);
    var numDiffChangeType = numDiff.AsChangeType();
    // The numbering values are also kept on the paragraph as attributes before numPr is rewritten.
    paragraph.Add(numDiff.GetValuesAsAttributes());

    var leftCompleteNumPr = numDiff.Left?.NumPr;
    var rightCompleteNumPr = numDiff.Right?.NumPr;

    if (paragraphChangeType == ChangeType.Delete) {
      Assert.That(rightCompleteNumPr == null, "rightNumPr is null");
      SetRevisionStatusInParaMarker(paragraph, ChangeType.Delete);
      if (Equals(leftCompleteNumPr, leftNumPr)) {
        return; // No change in numbering.
      }
      RemoveOrAddNumberingIn(Ppr(paragraph), leftCompleteNumPr);
    } else if (paragraphChangeType == ChangeType.Insert) {
      Assert.That(leftCompleteNumPr == null, "leftNumPr is null");
      SetRevisionStatusInParaMarker(paragraph, ChangeType.Insert);
      if (Equals(rightCompleteNumPr, leftNumPr)) {
        return; // No change in numbering.
      }
      RemoveOrAddNumberingIn(Ppr(paragraph), rightCompleteNumPr);
    } else {
      Assert.That(paragraphChangeType == ChangeType.Match);
      switch (numDiffChangeType) {
        case ChangeType.Delete:
          // Clears current numbering, since only the left side was numbered.
          if (leftNumPr != null) {
            RemoveOrAddNumberingIn(
              Ppr(paragraph), null);
          }
          if (!Equals(leftCompleteNumPr, rightNumPr)) {
            // PprInChange creates the pPrChange with revision attributes if the paragraph has none
            // yet.
            RemoveOrAddNumberingIn(PprInChange(paragraph), leftCompleteNumPr);
          }
          break;
        case ChangeType.Insert:
          if (rightNumPr != null) {
            // Clears the former numbering in pPrChange, since only the right side was numbered.
            RemoveOrAddNumberingIn(
              PprInChange(paragraph), null);
          }
          if (!Equals(rightCompleteNumPr, leftNumPr)) {
            RemoveOrAddNumberingIn(Ppr(paragraph), rightCompleteNumPr);
          }
          break;
        case ChangeType.Match:
          if (!Equals(rightCompleteNumPr, leftNumPr)) {
            RemoveOrAddNumberingIn(Ppr(paragraph), rightCompleteNumPr);
          }
          // Skipped when both sides agree, so matching numbering leaves no pPrChange entry, and
          // also when pPrChange already holds the left numbering.
          if (!Equals(leftCompleteNumPr, rightCompleteNumPr) && !Equals(leftCompleteNumPr, rightNumPr)) {
            RemoveOrAddNumberingIn(PprInChange(paragraph), leftCompleteNumPr);
          }
          break;
        default:
          return;
        // Neither side had numbering: any nonzero numId still in effect on pPr or pPrChange is
        // explicitly cleared.
        case null:
          if (leftNumPr != null && leftNumPr.NumId != "0") {
            RemoveOrAddNumberingIn(
              paragraph.Element(XNames.W.pPr).AssertNotNull(), null);
          }
          if (rightNumPr != null && rightNumPr.NumId != "0") {
            RemoveOrAddNumberingIn(
              paragraph.Element(XNames.W.pPr)?.Element(XNames.W.pPrChange)?.Element(XNames.W.pPr).AssertNotNull(), null);
          }
          // Styles to mark deletion -> remove for Show Changes as Objects.
          if (!HasShowChangesAsObjectsLayoutStyle(paragraph)) {
            SetRevisionStatusInParaMarker(paragraph, pgMarkerChangeType);
            // For an inserted or deleted paragraph mark, the property change record is dropped.
            if (pgMarkerChangeType is ChangeType.Insert or ChangeType.Delete) {
              Ppr(paragraph).Element(XNames.W.pPrChange)?.Remove();
            }
          }
          return;
      }
    }
  }

  /// <summary>
  /// Any existing numPr is replaced. A null numPr writes numId 0, which in WordprocessingML turns
  /// off numbering a style would otherwise supply; the element goes where the CT_PPr schema order
  /// requires.
  /// </summary>
  private static void RemoveOrAddNumberingIn(XElement paraProperties,
    NumPr? numPr) {
    paraProperties.Element(XNames.W.numPr)?.Remove();
    var numPrElement = numPr?.ToXElement()
      ?? new XElement(XNames.W.numPr, new XElement(XNames.W.numId, new XAttribute(XNames.W.val, "0")));

    paraProperties.InsertInWmlOrder(numPrElement, XNames.W.CT_PPr);
  }

  /// <summary>
  /// Change types other than Delete and Insert leave the paragraph mark unchanged.
  /// </summary>
  private void SetRevisionStatusInParaMarker(XElement paragraph, ChangeType changeType) {
    switch (changeType) {
      case ChangeType.Delete:
        AddContentRevisionStatusInParaMarker(paragraph, XNames.W.del, XNames.W.ins);
        break;
      case ChangeType.Insert:
        AddContentRevisionStatusInParaMarker(paragraph, XNames.W.ins, XNames.W.del);
        break;
    }
  }

  /// <summary>
  /// An existing mark of the wanted kind is left as is. Otherwise the opposite mark is removed
  /// first, so ins and del never both sit on one paragraph mark.
  /// </summary>
  private void AddContentRevisionStatusInParaMarker(XElement paragraph,
    XName elementToAdd, XName elementToRemove) {
    var rPr =
      Ppr(paragraph)
        .GetOrCreateElementInWmlOrder(XNames.W.rPr, XNames.W.CT_PPr);
    XElement? res = rPr.Element(elementToAdd);
    if (res != null) {
      return;
    }

    rPr.Element(elementToRemove)?.Remove();
    res = new XElement(elementToAdd, _docxCompareConfigHelper.GetRevisionAttributes());
    rPr.InsertInWmlOrder(res, XNames.W.CT_ParaRPr);
  }

  /// <summary>
  /// A new pPr is added as the first child, where WordprocessingML requires it.
  /// </summary>
  private static XElement Ppr(XElement paragraph) {
    var ppr = paragraph.Element(XNames.W.pPr);
    if (ppr != null) {
      return ppr;
    }

    ppr = new XElement(XNames.W.pPr);
    paragraph.AddFirst(ppr);
    return ppr;
  }

  /// <summary>
  /// Returns the pPr nested in pPrChange, creating pPrChange and its pPr in schema order when
  /// absent.
  /// </summary>
  private XElement PprInChange(XElement paragraph) {
    var pparent = Ppr(paragraph);

    var pprChange = pparent.Element(XNames.W.pPrChange);
    if (pprChange == null) {
      pprChange = new XElement(XNames.W.pPrChange, _docxCompareConfigHelper.GetRevisionAttributes());
      XElementExtensions.InsertInWmlOrder(pparent, pprChange, XNames.W.CT_PPr);
    }

    return XElementExtensions.GetOrCreateElementInWmlOrder(pprChange, XNames.W.pPr, XNames.W.CT_PPrChange);
  }

  private static (NumPr? LeftNumPr, NumPr? RightNumPr) GetNumPrBeforeAndAfter(
    XElement paragraph, EffectiveStyleDefinitionsCache styleCache) {
    var numPr = styleCache.GetEffectiveParagraphProperties(paragraph)
      .GetValueOrDefault<NumPr>();

    // Without a pPrChange there is no former numbering, so the right side is null.
    if (paragraph.Element(XNames.W.pPr)?.Element(XNames.W.pPrChange) is not { } pPrChange) {
      return (numPr, null);
    }

    var oldNumPr = styleCache.GetEffectiveParagraphProperties(pPrChange).GetValueOrDefault<NumPr>();
    return (numPr, oldNumPr);
  }

  private static ChangeType GetChangeType(XElement element, XName changeTypeAnnotation) {
    return ChangeTypeAnnotations.Read(element, changeTypeAnnotation);
  }

  /// <summary>
  /// The numbering elements are removed from the paragraph so they don't stay in the output; more
  /// than two fails the assertion.
  /// </summary>
  private static NumberingDifference GetNumberingDifference(XElement paragraph) {
    var numberings = paragraph.Elements(DR.numbering).ToList();
    Assert.That(numberings.Count <= 2, "numberings.Count <= 2");
    numberings.Remove();
    return numberings
      .Select(NumberingDifference.From)
      .Flatten();
  }

  /// <summary>
  /// When layout changes are shown this is always false; otherwise true for a paragraph whose only
  /// children are pPr, including one with no children at all.
  /// </summary>
  private bool HasShowChangesAsObjectsLayoutStyle(XElement paragraph) {
    if (_docxCompareConfig.StyleChanges.LayoutChanges == StyleChangeState.Show) {
      return false;
    }

    return paragraph.Elements()
      .All(e => e.Name.IsAnyOf(XNames.W.pPr));
  }

  private bool IsVanished(IReadOnlyXElement paragraph,
    EffectiveStyleDefinitionsCache styleCache) {
    // When hidden text is compared, no paragraph counts as vanished.
    if (_docxCompareConfig.CompareHiddenText) {
      return false;
    }

    if (paragraph.Element(XNames.W.pPr) is not { } pPr) {
      return false;
    }

    // Vanish is read from the effective run properties of the paragraph mark.
    return styleCache.GetEffectiveRunProperties(pPr)
      .TryGet(out Vanish vanish) && vanish.IsActive;
  }

  private static bool IsHidden(XElement p) {
    // Hidden means no displayable content: a displayable leaf, an inline numbering marker or an
    // inline drawing. Anchored drawings do not count.
    return !p.Descendants(null, m => DisplayableOrCouldContainIt(m)).Any(IsDisplayable);

    static bool IsDisplayable(XElement elem) {
      if (elem.Name.IsAnyOf(MarkupClass.DisplayableLeafElements)) {
        return true;
      }

      if (elem.Name == DR.inlineNumbering) {
        return true;
      }

      return IsInlineDrawing(elem);
    }
    static bool IsInlineDrawing(XElement elem) {
      return elem.Name == XNames.W.drawing && elem.Element(XNames.WP.inline) != null;
    }

    // Do not traverse everything, e.g., because run properties may have children that aren't flow content.
    bool DisplayableOrCouldContainIt(IReadOnlyXElement elem) {
      // Keeps the search out of pPr, rPr and nested flow containers.
      return !RunContentOrParaInsDel.Contains(elem.Name);
    }
  }

  /// <summary>
  /// Flow containers plus pPr and rPr, held as a set for quick lookups during traversal.
  /// </summary>
  static readonly IReadOnlyCollection<XName> RunContentOrParaInsDel =
    MarkupClass.FlowContainers.Concat(
      new[] {
        XNames.W.pPr, XNames.W.rPr,
      }).ToHashSet();
}
