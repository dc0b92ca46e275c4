using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;
using Newtonsoft.Json;

namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// Reports either a readable document path or that the supplied password was rejected.
/// </summary>
[Serializable]
[DataContract]
/// <summary>
/// Message type for holding the validated test file.
/// </summary>
public sealed record ValidatedDocumentResponse : ResponseBase
{
    /// <inheritdoc cref="ValidatedDocumentFilePath"/>
    private readonly string _ValidatedDocumentFilePath;

    /// <inheritdoc cref="IncorrectPassword"/>
    private readonly bool _IncorrectPassword;

    /// <summary>
    /// Used by deserialisation; it takes raw ids because the originating request is not available.
    /// </summary>
    [JsonConstructor]
    public ValidatedDocumentResponse(string requestId, ContextId requestContextId) 
        : base(requestId, requestContextId)
    {
        // Needed for deserialization
    }

    /// <summary>
    /// Takes its ids from the request so the reply can be paired with it.
    /// </summary>
    public ValidatedDocumentResponse(ValidatedDocumentRequest request)
        : base(request)
    {
    }

    /// <summary>
    /// Gets the local Path of the validated document file.
    /// </summary>
    /// <remarks>
    /// This may be a decrypted version of the input document.
    /// </remarks>
    [DataMember]
    public string ValidatedDocumentFilePath
    {
        // Kept as a plain string rather than FilePath, and it has no initial value, so it may be
        // null when unset.
        get => _ValidatedDocumentFilePath;
        init => _ValidatedDocumentFilePath = value;
    }

    /// <summary>
    /// Gets a flag indicating that the password provided did not match.
    /// </summary>
    [DataMember]
    public bool IncorrectPassword
    {
        // Defaults to false when not set, so a response only flags a wrong password when it is set
        // explicitly.
        get => _IncorrectPassword;
        init => _IncorrectPassword = value;
    }
}
