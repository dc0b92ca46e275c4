/*
 * Builds the text model of one page. The body paragraphs, and the watermark, header and footer
 * paragraphs, are each wrapped in a Content. Each Content exposes its paragraphs, a flat list of
 * text elements joined by a paragraph separator, and a matching list of elements labeled with
 * page, paragraph and line. Page passes itself into every Content it creates, so each labeled
 * element can reach its page. The two separators are shared static values, set once by the static
 * constructor.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction {
  public class Page {
    public int PageIndex { get; }
    public Size PageSize { get; }
    public Content BodyText { get; }
    public FloatingContent FloatingText { get; }

    /// <summary>
    /// Creates a new labeled element on each access; paragraph and line are null because the
    /// separator belongs to no paragraph or line.
    /// </summary>
    public LabeledTextElement LabeledParagraphSeparator =>
      new LabeledTextElement(this, null, null, ParagraphSeparator);

    public LabeledTextElement LabeledPageSeparator =>
      new LabeledTextElement(this, null, null, PageSeparator);

    public static readonly Separator ParagraphSeparator;
    public static readonly Separator PageSeparator;

    public Page(
      int pageIndex,
      Size pageSize,
      Paragraph[] bodyParagraphs,
      FloatingParagraphs floatingParagraphs) {
      PageIndex = pageIndex;
      PageSize = pageSize;
      // Passes this page before FloatingText is assigned; the Content constructor only stores the
      // page and reads separators from it, not BodyText or FloatingText.
      BodyText = Content.FromEnumerable(this, bodyParagraphs);
      FloatingText = FloatingContent.FromFloatingParagraphs(this, floatingParagraphs);
    }

    /// <summary>
    /// Runs before any Page or Content is used, so Content can read both separators: paragraphs are
    /// separated by a newline and pages by a form feed.
    /// </summary>
    static Page() {
      ParagraphSeparator = Separator.FromPhantomText("\n");
      PageSeparator = Separator.FromPhantomText('\f'.ToString());
    }

    public class Content {
      public Page Page { get; }
      public IReadOnlyList<Paragraph> Paragraphs { get; }
      public IReadOnlyList<TextElement> TextElements { get; }
      public IReadOnlyList<LabeledTextElement> LabeledTextElements { get; }

      private Content(Page page, IReadOnlyList<Paragraph> paragraphs) {
        Page = page;
        Paragraphs = paragraphs;
        // Flattens paragraphs into lines and lines into text elements, with ParagraphSeparator
        // joining the paragraphs.
        TextElements = Paragraphs
          .ViewSelection(paragraph => paragraph.Lines
            .ViewSelection(line => line.TextElements)
            .ViewConcatenation())
          .ViewJoined(Page.ParagraphSeparator);
        // Same shape as TextElements, but each element carries its paragraph and line;
        // LabeledParagraphSeparator is evaluated once here, so every join uses that one instance.
        LabeledTextElements = Paragraphs
          .ViewSelection(paragraph => paragraph.Lines
            .ViewSelection(line => line.TextElements
              .ViewSelection(textElement => new LabeledTextElement(Page, paragraph, line, textElement)))
            .ViewConcatenation())
          .ViewJoined(Page.LabeledParagraphSeparator);
      }

      public static Content FromReadOnlyList(Page page, IReadOnlyList<Paragraph> paragraphs) {
        return new Content(page, paragraphs);
      }

      /// <summary>
      /// ToList copies the sequence, so later changes to the source array do not reach this
      /// Content.
      /// </summary>
      public static Content FromEnumerable(Page page, IEnumerable<Paragraph> paragraphs) {
        return new Content(page, paragraphs.ToList());
      }
    }

    public class FloatingContent {
      public Page Page { get; }
      public Content WatermarkText { get; }
      public Content HeaderText { get; }
      public Content FooterText { get; }

      private FloatingContent(Page page, Content watermarkText, Content headerText, Content footerText) {
        Page = page;
        WatermarkText = watermarkText;
        HeaderText = headerText;
        FooterText = footerText;
      }

      public static FloatingContent FromFloatingParagraphs(Page page,
        FloatingParagraphs floatingParagraphs) {
        // The three lists are passed in unchanged, so each Content shares the arrays held by
        // floatingParagraphs; a null floatingParagraphs throws NullReferenceException here.
        return new FloatingContent(
          page,
          Content.FromReadOnlyList(page, floatingParagraphs.WatermarkParagraphs),
          Content.FromReadOnlyList(page, floatingParagraphs.HeaderParagraphs),
          Content.FromReadOnlyList(page, floatingParagraphs.FooterParagraphs));
      }
    }

    public class FloatingParagraphs {
      public IReadOnlyList<Paragraph> WatermarkParagraphs { get; }
      public IReadOnlyList<Paragraph> HeaderParagraphs { get; }
      public IReadOnlyList<Paragraph> FooterParagraphs { get; }

      public FloatingParagraphs(
        Paragraph[] watermarkParagraphs,
        Paragraph[] headerParagraphs,
        Paragraph[] footerParagraphs) {
        WatermarkParagraphs = watermarkParagraphs;
        HeaderParagraphs = headerParagraphs;
        FooterParagraphs = footerParagraphs;
      }
    }
  }
}
