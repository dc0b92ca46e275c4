using System;

namespace Lornetec.Docx.Model.Parsers
{
  /// <summary>
  /// This exception type indicates that there was a problem when parsing the document.
  /// </summary>
  [Serializable]
  public class ParseException : Exception
  {
    /// <param name="message">The text of the error message.</param>
    public ParseException(string message) : base(message) { }
  }
}
