/*
 * Collects message property values in settable form and produces MessageProperties from them. From
 * copies an existing instance into a new builder so it can be changed and rebuilt. Headers live in
 * a private dictionary guarded by a lock, while the scalar properties are plain settable fields
 * without locking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.AMQP.Connections
{
    /// <summary>
    /// A type-safe, nullability-safe builder for AMQP MessageProperties.
    /// </summary>
    public class MessagePropertiesBuilder
    {
        #region Nullables

        public String   ContentType     { get; set; }
        public String   CorrelationID   { get; set; }
        public RabbitMQ.Client.PublicationAddress        ReplyTo         { get; set; }    
        /// <summary>
        /// Messages built without setting this flag default to persistent.
        /// </summary>
        public Boolean  IsPersistent    { get; set; } = true;
        public Byte?    Priority        { get; set; }
        public DateTime? Timestamp      { get; set; }
        public String   Expiration      { get; set; }

        #endregion
        #region headers

        /// <summary>
        /// Gets or sets a header value as a plain .NET object, e.g. Int32, String, Byte[].
        /// </summary>
        public Object this [String headerName] {
            get {
                lock (_kicthenSink) {
                    // Reading a header name that has not been set throws KeyNotFoundException.
                    // Setting a name that already exists overwrites its value.
                    return _headers[headerName];
                }
            }
            set {
                lock (_kicthenSink) {
                    _headers[headerName] = value;
                }
            }
        }

        /// <summary>
        /// This lock guards the header dictionary in the indexer and in ToMessageProperties; it
        /// does not cover the scalar properties.
        /// </summary>
        private readonly Object _kicthenSink = new Object();
        private readonly Dictionary<String, Object> _headers;

        #endregion // headers
        #region Constructor(s)

        private MessagePropertiesBuilder(IReadOnlyDictionary<String, Object> headers)
        {
            // The incoming headers are copied into a new dictionary, so changing this builder
            // never changes the source. A null source becomes an empty dictionary, so _headers is
            // never null.
            _headers     = (headers == null ? null : headers.ToDictionary(kvp => kvp.Key, kvp => kvp.Value)) 
                                 ?? new Dictionary<String, Object>();
        }
        public MessagePropertiesBuilder() : this(null)
        {
        }

        #endregion

        public MessageProperties ToMessageProperties()
        {
            lock (_kicthenSink) {
                // An empty header set is passed as null, so MessageProperties.Headers is null
                // rather than empty. A round trip through From and back therefore keeps a null
                // Headers value null.
                return new MessageProperties(this.ContentType, this.CorrelationID, this.ReplyTo, this.IsPersistent, this.Priority, this.Timestamp, this.Expiration, _headers.Count == 0 ? null : _headers);
            }
        }

        public static MessagePropertiesBuilder From(MessageProperties messageProperties)
        {
            // Passing a null messageProperties throws NullReferenceException when its Headers
            // property is read.
            return new MessagePropertiesBuilder(messageProperties.Headers)
            {
                ContentType  = messageProperties.ContentType,
                CorrelationID = messageProperties.CorrelationID,
                ReplyTo      = messageProperties.ReplyTo,
                IsPersistent = messageProperties.IsPersistent,
                Priority     = messageProperties.Priority,
                Timestamp    = messageProperties.Timestamp,
                Expiration   = messageProperties.Expiration
            };
        }

    }
}
