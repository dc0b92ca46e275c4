namespace Lornetec.Docx.Common;

/// <summary>
/// Generic interface for docx creation functionality.
/// </summary>
public interface IDocxCreator
{
   /// <summary>
   /// Creates a Docx document file specified in the <paramref name="documentPath"/>
   /// with the contents of string <paramref name="content"/>.
   /// Used in tests.
   /// </summary>
   /// <param name="documentPath">the path where the file will be placed</param>
   /// <param name="content">the textual content of the file</param>
   /// <param name="font">the text font</param>
   void CreateDocxFile(string documentPath, string content, string font);
}
