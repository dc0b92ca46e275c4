using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;

namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// Carries no data beyond the context id, which identifies the requesting product.
/// </summary>
[Serializable]
[DataContract]
/// <summary>
/// Message type for requesting an evaluation as to whether the requesting product has permission to override the CompareTool's global Word settings.
/// </summary>
public record WordSettingsOverrideCheckRequest(ContextId ContextId)
    : RequestBase(ContextId);
