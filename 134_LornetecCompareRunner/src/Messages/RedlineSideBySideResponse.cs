using System;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.DesktopCommunicationUtils;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.Messages
{
    /// <summary>
    /// A response sent when completed redline generation for a redline can be returned
    /// </summary>
    [DataContract]
	[Serializable]
    public record RedlineSideBySideResponse : ResponseBase
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="RedlineSideBySideResponse"/> class.
		/// </summary>
		/// <param name="requestId">The identifier of the request this response belongs to</param>
		/// <param name="requestContextId">The context of the request this response belongs to</param>
		[JsonConstructor]
		public RedlineSideBySideResponse(string? requestId, 
			ContextId requestContextId) 
			: base(requestId, requestContextId)
		{
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="RedlineSideBySideResponse"/> class.
		/// </summary>
		/// <param name="request">The request to which this response corresponds</param>
		public RedlineSideBySideResponse(RedlineSideBySideRequest request)
			: base(request)
		{
		}


		/// <summary>
		/// Left PDF file path and file name to be displayed in the Job metadata
		/// </summary>
		[DataMember]
		public required FilePath LeftPdfPath { get; init; }


		/// <summary>
		/// Right file path and file name to be displayed in the Job metadata
		/// </summary>
		[DataMember]
		public required FilePath RightPdfPath { get; init; }

        /// <summary>
        /// Comparison data file path and file name 
        /// </summary>
        [DataMember]
        public required FilePath ComparisonDataPath { get; init; }

        /// <summary>
        /// The metadata path for Digital Redline
        /// </summary>
        [DataMember]
        public required FilePath ScrollMapPath { get; init; }
    }

}
