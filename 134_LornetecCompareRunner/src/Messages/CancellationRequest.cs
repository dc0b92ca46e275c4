/*
 * Request message record that carries only its ContextId, passed unchanged to the RequestBase
 * constructor.
 */
using System;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;

namespace Lornetec.CompareRunner.Messages;

[Serializable]
[DataContract]
public record CancellationRequest(ContextId ContextId) : RequestBase(ContextId);
