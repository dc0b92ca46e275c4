namespace Lornetec.Office.Word;

using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

/// <summary>
///     Denotes cases where a document cannot be opened because either an incorrect password has
///     been supplied, or a required password was not supplied.
/// </summary>
/// <remarks>
///     Also used in cases where the document format is entirely unrecognised.
///     Word provides very little help in identifying the cause of file errors.
/// </remarks>
[Serializable]
public class WordIncorrectPasswordException : OfficeIncorrectPasswordException
{
   /// <summary>
   /// The COM error is kept as the inner exception, since it may come from a password problem or an
   /// unrecognised file format.
   /// </summary>
   public WordIncorrectPasswordException(COMException innerException) : base(innerException)
   {}

   /// <summary>
   ///     Deserializes a new instance of <see cref="WordIncorrectPasswordException"/> which was serialized 
   ///     through <see cref="System.Runtime.Serialization.ISerializable"/>.
   /// </summary>
   protected WordIncorrectPasswordException(
      SerializationInfo serializationInfo, StreamingContext streamingContext
   ) : base(serializationInfo, streamingContext)
   {}
}
