using System;

namespace Lornetec.Docx.ChangeList.Layout;

/// <summary>Exception that can occur in <see cref="LayoutExtractor" />.</summary>
/// <param name="message">Message.</param>
public sealed class DocxLayoutException(string message) : Exception(message);
