/*
 * Exception type with parameterless, message and serialization constructors; it adds no members of
 * its own.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.Docx.Model
{
  [Serializable]
  public class NotFoundException : Exception
  {
    public NotFoundException() { }

    public NotFoundException(string message) : base(message) { }

    protected NotFoundException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
    {
    }
  }
}
