namespace Lornetec.Html.Model.Processing;

/// <summary>
/// Specifies how to handle processing of HTML “block” elements.
/// </summary>
public enum BlockHandling
{
  /// <summary>
  /// Block elements should be maintained as such.
  /// For example, in DOCX, they may appear as their own maintained sections,
  /// or appear in a text cell of a table.
  /// </summary>
  /// <remarks>
  /// E.g., “&lt;div id="my-div"&gt;This is my div.&lt;/div&gt; should be
  /// preserved in DOCX as a section that of text that retains the “id” styling.”
  /// </remarks>
  Maintain,

  /// <summary>
  /// Block elements should be converted to paragraphs or ordered/unordered lists
  /// with run formatting if possible, or otherwise the content
  /// fall through for further handling.
  /// </summary>
  /// <remarks>
  /// <para>
  /// E.g., “&lt;div id="my-div"&gt;This is my div.&lt;/div&gt; should be
  /// rendered as a DOCX paragraph of a single run of text, with styling added on top.”
  /// </para>
  /// <para>
  /// Conversion only occurs for children of block elements that don’t
  /// also contain/constitute block elements.
  /// For example, an inner &lt;div&gt; in an outer &lt;div&gt; will not be affected
  /// by its parent since this handling method is applied bottom-up.
  /// </para>
  /// <para>
  /// In the absence of Maintain, nested containers elements should be
  /// evaluated at innermost levels first, with matching block containers
  /// converted and non-block (i.e., rune-level) elements such as texts, images,
  /// or other unsupported elements simply skipped over.
  /// </para>
  /// </remarks>
  ConvertOrFallthrough,

  /// <summary>
  /// Block elements should be converted to paragraphs or ordered/unordered lists
  /// with run formatting if possible, or otherwise the content
  /// is preserved as a paragraph with verbatim HTML.
  /// </summary>
  /// <remarks>
  /// <para>
  /// E.g., “&lt;div id="my-div"&gt;This is my div.&lt;/div&gt; should be
  /// rendered as a DOCX paragraph of a single run of text, with styling added on top.”
  /// </para>
  /// </remarks>
  ConvertOrPreserve,

  /// <summary>
  /// Block elements are converted as they are, and no block container processing step runs on
  /// the parsed document.
  /// </summary>
  Off,

  /// <summary>
  /// Each block element becomes one element from the converter's factory (e.g. a paragraph) with
  /// all of its content converted into it.
  /// </summary>
  ConvertToParagraph,

  /// <summary>
  /// Block elements are converted as in <see cref="ConvertOrPreserve"/>, keeping the nesting of
  /// their content, but without start and end markers around them.
  /// </summary>
  ConvertPreserveHierarchy
}
