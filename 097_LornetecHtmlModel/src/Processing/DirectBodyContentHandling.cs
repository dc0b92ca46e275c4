namespace Lornetec.Html.Model.Processing;

/// <summary>
/// Determines whether to normalise direct body content by wrapping it in a
/// synthetic block, or preserve original HTML body content as-is.
/// </summary>
/// <remarks>
/// In DOCX simplification, content within the html body element which is not
/// wrapped by either a block or run element is considered an error or oversight.
/// It is normalised by adding a synthetic "block" element like a `p` or
/// `ul`. By default, un-blockified body-level markup is rationalised. e.g.:
/// <code>
/// &lt;body&gt;
///   "This is some direct body content."
///   &lt;span&gt;It contains inline markup&lt;b&gt;.&lt;/b&gt;&lt;/span&gt;
/// &lt;/body&gt;
/// </code>
/// This would be transformed into the equivalent output as if the source was:
/// <code>
/// &lt;body&gt;
///   &lt;p&gt;
///     "This is some direct body content."
///     &lt;span&gt;It contains inline markup&lt;b&gt;.&lt;/b&gt;&lt;/span&gt;
///   &lt;/p&gt;
/// &lt;/body&gt;
/// </code>
/// </remarks>
public enum DirectBodyContentHandling
{
  /// <summary>
  /// Direct content will be normalised.
  /// </summary>
  Normalise,

  /// <summary>
  /// Direct content will be preserved as-is from the source HTML body.
  /// </summary>
  Preserve,
}
