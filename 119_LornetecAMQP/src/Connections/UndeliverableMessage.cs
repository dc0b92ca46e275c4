/*
 * Extends Message with a text reason and a numeric reason code, both set once at construction.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lornetec.AMQP.Connections
{
	public class UndeliverableMessage : Message
	{
		public string Reason { get; }
		public uint ReasonCode { get; }

		/// <summary>
		/// Tells the compiler this constructor sets every required member, so callers need no
		/// object initializer.
		/// </summary>
		[SetsRequiredMembers]
		public UndeliverableMessage(
			// ReSharper disable once RedundantNameQualifier
			global::System.Byte[] body,
			MessageProperties properties,
			MessageRoutingInformation routingInformation,
			string reason,
			uint reasonCode
		) : base(body, properties, routingInformation)
		{
			Reason = reason;
			ReasonCode = reasonCode;
		}
	}
}
