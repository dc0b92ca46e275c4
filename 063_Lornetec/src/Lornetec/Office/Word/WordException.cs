namespace Lornetec.Office.Word;

using Lornetec.Utilities.NetStandard.ExceptionHandling;

using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

/// <summary>
///     Denotes an exception that was thrown by, or is otherwise associated with, Word.
/// </summary>
[Serializable]
public class WordException : OfficeException
{
   /// <summary>
   /// Carries both a message for users and a separate technical message for diagnostics.
   /// </summary>
   public WordException(
      string friendlyMessage,
      string technicalMessage
   ) : base(friendlyMessage, technicalMessage)
   {}

   /// <summary>
   /// Wraps a COM failure raised by Word, keeping it as the inner cause.
   /// </summary>
   public WordException(
      string friendlyMessage, COMException ex
   ) : base(friendlyMessage, ex)
   {}

   /// <summary>
   /// Wraps an I/O failure met while working with a Word document.
   /// </summary>
   public WordException(
      string friendlyMessage,
      LornetecIoException ex
   ) : base(friendlyMessage, ex)
   {}

   /// <summary>
   ///     Deserializes a new instance of <see cref="WordException"/> which was serialized 
   ///     through <see cref="System.Runtime.Serialization.ISerializable"/>.
   /// </summary>
   protected WordException(
      SerializationInfo serializationInfo, StreamingContext streamingContext
   ) : base(serializationInfo, streamingContext)
   {}
}
