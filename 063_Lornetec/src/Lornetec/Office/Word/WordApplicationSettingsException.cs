/*
 * Exception type for Word settings errors, with the serialization constructor that goes with the
 * Serializable attribute.
 */
using System.Runtime.Serialization;

namespace Lornetec.Office.Word;

[Serializable]
public sealed class WordApplicationSettingsException : Exception
{
    public WordApplicationSettingsException(string msg) : base(msg) { }
    private WordApplicationSettingsException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext) { }
}
