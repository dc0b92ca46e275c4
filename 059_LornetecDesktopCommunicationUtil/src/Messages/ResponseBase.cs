/*
 * Abstract base record for replies. The protected constructor copies a request's Id and ContextId
 * into RequestId and RequestContextId, pairing each response with its request. TypeLabel carries
 * the runtime class name.
 */
using System;
using Orleans;
using System.Runtime.Serialization;

namespace Lornetec.DesktopCommunicationUtils.Messages
{
    [Serializable]
    [DataContract]
    [GenerateSerializer]
    public abstract record ResponseBase(string RequestId, ContextId RequestContextId)
    {
        /// <summary>
        /// Answers <paramref name="request"/>: takes its id and context id.
        /// </summary>
        protected ResponseBase(RequestBase request) : this(request.Id, request.ContextId)
        {
        }

        [DataMember, Id(0)]
        public string RequestId { get; init; } = RequestId;

        [DataMember, Id(1)]
        public ContextId RequestContextId { get; init; } = RequestContextId;
        
        [DataMember]
        public string TypeLabel => GetType().Name;
        
    }
}
