using System.Runtime.Serialization;

// ReSharper disable once CheckNamespace
namespace Lornetec.Aspose.License;

/// <summary>
/// Serializable, with the private serialization constructor below, so this exception can still be
/// rebuilt from serialized data.
/// </summary>
[Serializable]
public sealed class AsposeLicenseException : Exception
{
    public AsposeLicenseException(string message) 
        : base(message)
    {
    }

    // This exists here to disable the warning about the removal of the
    // no-args base constructor.
    #pragma warning disable RCS1194
    private AsposeLicenseException(SerializationInfo serializationInfo, StreamingContext streamingContext)
        : base(serializationInfo, streamingContext)
    {
    }
    #pragma warning restore RCS1194
}
