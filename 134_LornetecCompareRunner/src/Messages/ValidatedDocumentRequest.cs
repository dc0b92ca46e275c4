using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// Sealed, unlike the PDF messages, so no further message type can derive from it.
/// </summary>
[Serializable]
[DataContract]
/// <summary>
/// Message type for requesting the validated test document.
/// </summary>
public sealed record ValidatedDocumentRequest(ContextId ContextId)
    : RequestBase(ContextId)
{
    /// <inheritdoc cref="FilePath"/>
    private readonly FilePath _FilePath;

    /// <inheritdoc cref="Password"/>
    private readonly string _Password = string.Empty;

    /// <summary>
    /// Gets the path to the protected document.
    /// </summary>
    [DataMember]
    public required FilePath FilePath
    {
        // Required, so no request can be created without a document path.
        get => _FilePath;
        init => _FilePath = value;
    }

    /// <summary>
    /// Gets the password used to try and decrypt the document.
    /// </summary>
    [DataMember]
    public string Password
    {
        // Optional; when not set, the empty-string default stands in place of null.
        get => _Password;
        init => _Password = value;
    }
}
