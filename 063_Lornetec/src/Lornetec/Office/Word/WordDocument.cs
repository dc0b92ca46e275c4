namespace Lornetec.Office.Word;

/// <summary>
///     Describes a Word document and its current state.
/// </summary>
public sealed class WordDocument(
   string fullName,
   string name,
   WordDocument.DocumentType type,
   bool protectedView,
   bool readOnly,
   bool active,
   bool saved,
   int wordCount,
   int paragraphCount,
   bool trackChangesEnabled,
   string wordVersion
)
{
   /// <summary>
   /// Only documents and templates are distinguished; no other file kind has a value here.
   /// </summary>
   public enum DocumentType
   {
      /// <summary>
      ///     Indicates the document is a Word document (.doc or .docx).
      /// </summary>
      Document,
      /// <summary>
      ///     Indicates the document is a Word template (.dot or .dotx).
      /// </summary>
      Template,
   }

   /// <summary>
   /// All fields are captured once at construction and never change, so a WordDocument is a
   /// snapshot, not a live view of Word's state.
   /// </summary>
   public readonly string FullName = fullName;
   public readonly string Name = name;
   public readonly DocumentType Type = type;

   public readonly bool ProtectedView = protectedView;
   public readonly bool ReadOnly = readOnly;
   public readonly bool Active = active;
   public readonly bool Saved = saved;

   public readonly int WordCount = wordCount;
   public readonly int ParagraphCount = paragraphCount;
   public readonly bool TrackChangesEnabled = trackChangesEnabled;
   public readonly string WordVersion = wordVersion;
}
