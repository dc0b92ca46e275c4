/*
 * Wraps slide, table, text, list marker, paragraph and shape edits in change events and passes
 * each one to a registry's Add. The overload that is picked depends on the registry interface:
 * IEventRegistry takes whole slides, ISlideEventRegistry takes portions, cell ranges, rows,
 * columns and shapes, ITextEventRegistry takes portions, markers and replacements, and
 * IParagraphEventRegistry takes paragraphs. Each method builds its event and hands it on without
 * keeping any state.
 */
using Aspose.Slides;
using Aspose.Slides.Charts;
using Lornetec.Pptx.ChangeList;
using Lornetec.Pptx.ChangeList.Events;
using Lornetec.Utilities.NetStandard.Extensions;

using System;

namespace Lornetec.Pptx.Redline.Extensions {
  internal static class EventRegistryExtensions {

    #region Slides

    public static void Add(this IEventRegistry registry, ISlide slide, EditEvent.Revision change) {
      registry.Add(new PresentationEvent.SlideChange(slide, change));
    }
    
    #endregion

    #region Slide

    /// <summary>
    /// Unlike the ITextEventRegistry overload below, this one records the portion even when its
    /// text is empty.
    /// </summary>
    public static void Add(this ISlideEventRegistry registry, Anchor anchor, IPortion p, EditEvent.Revision change) {
      registry.Add(new SlideEvent.TextChange(new PortionRef(anchor, p), change));
    }

    /// <summary>
    /// The two corners of the changed cell block are wrapped as CellRef pairs in the order row,
    /// column, so (1,0)-(2,3) covers rows 1 to 2 and columns 0 to 3.
    /// </summary>
    public static void Add(this ISlideEventRegistry registry, ITable table, int FromRow, int FromCol, int ToRow, int ToCol, EditEvent.Revision change) {
      registry.Add(new SlideEvent.CellChange(table, new CellRef(FromRow, FromCol), new CellRef(ToRow, ToCol), change));
    }

    public static void AddRow(this ISlideEventRegistry registry, ITable table, int row, EditEvent.Revision change) {
      registry.Add(new SlideEvent.RowChange(table, row, change));
    }

    public static void AddCol(this ISlideEventRegistry registry, ITable table, int col, EditEvent.Revision change) {
      registry.Add(new SlideEvent.ColChange(table, col, change));
    }

    #endregion

    #region TextBlocks

    /// <summary>
    /// Portions whose text is null or empty are dropped here, so they never become text events.
    /// </summary>
    public static void Add(this ITextEventRegistry registry, Anchor anchor, IPortion p, EditEvent.Revision change) {
      if (!p.Text.IsNullOrEmpty()) {
        registry.Add(new SlideEvent.TextChange(new PortionRef(anchor, p), change));
      }
    }

    public static void Add(this ITextEventRegistry registry, Anchor anchor, SlideEvent.ListMarker p, EditEvent.Revision change) {
      registry.Add(new SlideEvent.MarkerChange(anchor, p, change));
    }

    public static void AddDelIns(this ITextEventRegistry registry, Anchor anchor, SlideEvent.ListMarker prev, SlideEvent.ListMarker curr) {
      registry.Add(new SlideEvent.MarkerDelIns(anchor, prev, curr));
    }

    #endregion

    #region Paragraphs

    public static void Add(this IParagraphEventRegistry registry, Anchor anchor, string marker, IParagraph p, EditEvent.Revision change) {
      registry.Add(new SlideEvent.ParagraphChange(anchor, marker, p, change));
    }

    #endregion

    /// <summary>
    /// Arm order matters: tables and charts get their own event types, and any other shape,
    /// including one that matches neither pattern, falls back to ShapeChange.
    /// </summary>
    public static void Add(this ISlideEventRegistry registry, IShape shape, EditEvent.Revision change) {
      registry.Add(shape switch {
        ITable t => new SlideEvent.TableChange(t, change),
        IChart c => new SlideEvent.ChartChange(c, change),
        _ => new SlideEvent.ShapeChange(shape, change)
      });
    }

    /// <summary>
    /// Both sides share one anchor. With both portions present the event is a replacement. With
    /// only del it is a Delete, and with only ins it is an Insert. If both are null it throws
    /// InvalidOperationException.
    /// </summary>
    public static void AddDelIns(this ITextEventRegistry registry, Anchor anchor, Portion del, Portion ins) {
      registry.Add((del, ins) switch {
        (not null, not null) =>
          new SlideEvent.TextDelIns(new PortionRef(anchor, del), new PortionRef(anchor, ins)),
        (not null, null) =>
          new SlideEvent.TextChange(new PortionRef(anchor, del), EditEvent.Revision.Delete),
        (null, not null) =>
          new SlideEvent.TextChange(new PortionRef(anchor, ins), EditEvent.Revision.Insert),
        _ => throw new System.InvalidOperationException("Expected non-null Portion in text replacement")
      });
    }
  }
}
