/*
 * Exception type for document model failures, built from a message or from serialization data.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.Docx.Model
{
  [Serializable]
  public class DocxModelException : Exception
  {
    public DocxModelException(string message) : base(message) { }

    protected DocxModelException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
    {
    }
  }
}
