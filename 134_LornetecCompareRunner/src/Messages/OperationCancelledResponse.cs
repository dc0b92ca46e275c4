using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;

namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// Response for a <see cref="CancelOperationRequest"/>
/// </summary>
public record OperationCancelledResponse : ResponseBase
{
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="requestId"></param>
    /// <param name="requestContextId"></param>
    [Newtonsoft.Json.JsonConstructor]
    public OperationCancelledResponse(string requestId, ContextId requestContextId) :
        base(requestId, requestContextId) { }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="request">The original request.</param>
    public OperationCancelledResponse(RequestBase request) 
        : base(request)
    {
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    /// <param name="original"></param>
    protected OperationCancelledResponse(OperationCancelledResponse original) : base(original)
    {
    }
}
