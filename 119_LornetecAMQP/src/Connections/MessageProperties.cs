/*
 * Holds the AMQP properties of a message in a form that cannot be changed after construction. The
 * constructor checks priority and takes its own copy of the headers. The data contract attributes
 * let the properties be serialized, and MessagePropertiesBuilder creates instances and reads them
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.AMQP.Connections
{
    /// <summary>
    /// An immutable, mirror of
    ///  <see cref="RabbitMQ.Client.IBasicProperties"/> for our own purposes.
    /// </summary>
    [DataContract()]
    public class MessageProperties
    {
        #region Accessors

        /// <summary>
        /// Members with EmitDefaultValue = false are left out of serialized output while they hold
        /// null, so only the properties that were set appear.
        /// </summary>
        [DataMember (IsRequired = false, EmitDefaultValue = false)]
        public String ContentType { get; private set; } // null
        [DataMember (IsRequired = false, EmitDefaultValue = false)]
        public String CorrelationID { get; private set; } // null
        [DataMember (IsRequired = false, EmitDefaultValue = false)]
        public RabbitMQ.Client.PublicationAddress ReplyTo { get; private set; } // null
        /// <summary>
        /// IsPersistent is required and is always emitted, so a false value is still written out
        /// explicitly.
        /// </summary>
        [DataMember (IsRequired = true,  EmitDefaultValue = true )]
        public Boolean IsPersistent { get; private set; }
        [DataMember (IsRequired = false, EmitDefaultValue = false)]
        public Byte? Priority { get; private set; } // null
        [DataMember (IsRequired = false, EmitDefaultValue = false)]
        public DateTime? Timestamp { get; private set; } // null
        [DataMember (IsRequired = false, EmitDefaultValue = false)]
        public String Expiration { get; private set; } // null
        [DataMember (IsRequired = false, EmitDefaultValue = false)]
        public IReadOnlyDictionary<String, Object> Headers { get; private set; } // null

        #endregion
        #region Constructors

        public MessageProperties(
            String                   contentType, 
            String                   correlationID, 
            RabbitMQ.Client.PublicationAddress      replyTo, 
            Boolean                  isPersistent,
            Byte?                    priority, 
            DateTime?                timestamp, 
            String                   expiration,
            IDictionary<String,Object>      headers)
        {
            // Byte cannot be negative, so this check alone limits priority to 0–9. A value such as
            // 12 is rejected here, and a null priority skips the check entirely.
            if (priority.HasValue && priority.Value > 9)
            {
                // The failure is first reported through Assert, then thrown as an
                // ArgumentOutOfRangeException that names the parameter and carries the bad value.
                Assert.That(false, "'priority' has an invalid value.");
                throw new ArgumentOutOfRangeException(nameof(priority), priority, "If present, priority must be a value between 0 and 9 inclusive.");
            }

            this.ContentType    = contentType;
            this.CorrelationID  = correlationID;
            this.ReplyTo        = replyTo;
            this.IsPersistent   = isPersistent;
            this.Priority       = priority;
            this.Timestamp      = timestamp;
            this.Expiration     = expiration;
            // ToDictionary builds a new dictionary before it is wrapped as read-only. Later
            // changes to the caller's dictionary, such as the builder's own header map, therefore
            // do not appear here. Header values themselves, for example Byte[] arrays, are shared
            // and not copied.
            this.Headers        = headers == null ? null : new System.Collections.ObjectModel.ReadOnlyDictionary<String,Object>(headers.ToDictionary(kvp => kvp.Key, kvp => kvp.Value));
        }

        #endregion

    }
}
