using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.AMQP.Connections;
using Lornetec.Monitoring;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Newtonsoft.Json;

namespace Lornetec.AMQP.Consumers.RPC
{
    /// <summary>
    /// Immutable description of how a handler answers one RPC request: an acknowledgement, an
    /// optional reply body with its properties, and any follow-up messages. Every instance comes
    /// from a static factory or from AndSend, because the constructor is private.
    /// </summary>
    public class Reply
    {
        /// <summary>
        /// Only Accept sends the request away for good; RejectAndRequeue puts it back on the queue,
        /// so a handler that always retries will see the same request again.
        /// </summary>
        public enum AcknowledgementKind
        {
            Accept,
            RejectAndDestroy,
            RejectAndRequeue
        }

        private readonly AcknowledgementKind acknowledgement;
        /// <summary>
        /// Null together with replyProperties means no reply is published. The consumer decides
        /// whether to reply by looking at the properties, not the body.
        /// </summary>
        private readonly byte[]? replyBody;
        private readonly MessageProperties? replyProperties;
        /// <summary>
        /// Never null: the constructor replaces a missing list with an empty array.
        /// </summary>
        private readonly IReadOnlyList<Message> followUpMessages;

        /// <summary>
        /// Accept the request, no reply.
        /// If you want to publish a reply, use the <cref>SuccessJSON</cref> factory method instead.
        /// </summary>
        public static Reply Success()
        {
            // No properties here, so the consumer publishes no reply even when the request has a
            // ReplyTo.
            return new Reply(AcknowledgementKind.Accept, replyBody: null, replyProperties: null);
        }

        /// <summary>
        /// Reject the request, but destroy it, because we know it cannot succeed at this time.
        /// </summary>
        public static Reply Error()
        {
            // Destroy rather than requeue, so a request that can never succeed does not loop back
            // to this consumer.
            return new Reply(AcknowledgementKind.RejectAndDestroy, replyBody: null, replyProperties: null);
        }

        /// <summary>
        /// Reject the request, but requeue it so that we can try again soon.
        /// </summary>
        public static Reply Retry()
        {
            return new Reply(AcknowledgementKind.RejectAndRequeue, replyBody: null, replyProperties: null);
        }

        /// <summary>
        /// Accept the request and reply with the given contents. The object to
        /// be serialized should be passed as a UTF-8 encoded byte array, and it
        /// will be sent with a content type of 'application/vnd.lornetec.reply+json'.
        /// If you've previously got data in a string representation, serialize it with
        /// <c>SuccessJSON(s.ToUtf8Bytes())</c>. If you have an object, serialize
        /// it with one of the other factory methods that take an object.
        /// </summary>
        public static Reply SuccessJSON(byte[] jsonBodyAsUTF8)
        {
            // Setting properties is what makes the consumer publish a reply. The content type lets
            // the caller tell a success body from an error body sent with the same Accept.
            return new Reply(AcknowledgementKind.Accept, jsonBodyAsUTF8, new MessagePropertiesBuilder { ContentType = "application/vnd.lornetec.reply+json" }.ToMessageProperties());
        }

        /// <summary>
        /// Accept the request and reply with the given contents. The string will
        /// be serialized to UTF-8 and sent with a content type of 'application/vnd.lornetec.reply+json'.
        /// </summary>
        public static Reply SuccessJSON(string jsonBody)
        {
            // ToUtf8Bytes is asserted non-null so the byte overload always gets a body. This
            // overload takes the string as finished JSON and does not serialize it again.
            return SuccessJSON((jsonBody.ToUtf8Bytes()).AssertNotNull());
        }

        /// <summary>
        /// Accept the request and reply with the given contents. The dictionary
        /// will be serialized to a JSON object and sent with a content type of
        /// 'application/vnd.lornetec.reply+json'.
        /// </summary>
        public static Reply SuccessJSON(IDictionary<string, object> body)
        {
            // This overload is more specific than the generic ones, so plain object dictionaries
            // come here; all of them end up as the same JSON object.
            return SuccessJSON(SerializeObjectForReply(body));
        }

        /// <summary>
        /// Accept the request and reply with the given contents. The dictionary
        /// will be serialized to a JSON object and sent with a content type of
        /// 'application/vnd.lornetec.reply+json'.
        /// </summary>
        public static Reply SuccessJSON<TValues>(IDictionary<string, TValues> body)
        {
            return SuccessJSON(SerializeObjectForReply(body));
        }

        /// <summary>
        /// Accept the request and reply with the given contents. The object will
        /// be serialized to JSON and sent with a content type of 'application/vnd.lornetec.reply+json'.
        /// </summary>
        public static Reply SuccessJSON<T>(T body)
        {
            // Overload resolution picks this for any type without a closer match, including a
            // string held as T or object; such a string is serialized to a quoted JSON string, not
            // passed through.
            return SuccessJSON(SerializeObjectForReply(body));
        }

        /// <summary>
        /// Accept the request and reply with the given contents. The object to
        /// be serialized should be passed as a UTF-8 encoded byte array, and it
        /// will be sent with a content type of 'application/json'. If you've
        /// previously got data in a string representation, serialize it with
        /// <c>SuccessRawJSON(s.ToUtf8Bytes())</c>. If you have an object, serialize
        /// it with one of the other factory methods that take an object.
        /// </summary>
        public static Reply SuccessRawJSON(byte[] jsonBodyAsUTF8)
        {
            // The Raw variants differ from SuccessJSON only in content type, for callers that
            // expect plain JSON without the reply media type.
            return new Reply(AcknowledgementKind.Accept, jsonBodyAsUTF8, new MessagePropertiesBuilder {ContentType = "application/json"}.ToMessageProperties());
        }

        /// <summary>
        /// Accept the request and reply with the given contents. The string will
        /// be serialized to UTF-8 and sent with a content type of 'application/json'.
        /// </summary>
        public static Reply SuccessRawJSON(string jsonBody)
        {
            return SuccessRawJSON((jsonBody.ToUtf8Bytes()).AssertNotNull());
        }

        /// <summary>
        /// Accept the request and reply with the given contents. The dictionary
        /// will be serialized to a JSON object and sent with a content type of
        /// 'application/json'.
        /// </summary>
        public static Reply SuccessRawJSON(IDictionary<string, object> body)
        {
            return SuccessRawJSON(SerializeObjectForReply(body));
        }

        /// <summary>
        /// Accept the request and reply with the given contents. The dictionary
        /// will be serialized to a JSON object and sent with a content type of
        /// 'application/json'.
        /// </summary>
        public static Reply SuccessRawJSON<TValues>(IDictionary<string, TValues> body)
        {
            return SuccessRawJSON(SerializeObjectForReply(body));
        }

        /// <summary>
        /// Accept the request and reply with the given contents. The object will
        /// be serialized to JSON and sent with a content type of 'application/json'.
        /// </summary>
        public static Reply SuccessRawJSON<T>(T body)
        {
            return SuccessRawJSON(SerializeObjectForReply(body));
        }

        /// <summary>
        /// Accept the request and reply with the given contents. The content
        /// type of the reply will be set to 'application/vnd.lornetec.reply+binary'.
        /// </summary>
        public static Reply SuccessBinary(byte[] body)
        {
            // The body is passed on as given, with no encoding or copy.
            return new Reply(AcknowledgementKind.Accept, body, new MessagePropertiesBuilder {ContentType = "application/vnd.lornetec.reply+binary"}.ToMessageProperties());
        }

        /// <summary>
        /// Accept the request (and thus not retry) and reply with the given contents. The object to be
        /// serialized should be passed as a UTF-8 encoded byte array, and it will
        /// be sent with a content type of 'application/vnd.lornetec.error+json'.
        /// If you've previously got data in a string representation, serialize
        /// it with <c>ErrorJSON(s.ToUtf8Bytes())</c>. If you have an object,
        /// serialize it with <c>ErrorJSON(object.ToJSON())</c>.
        /// </summary>
        public static Reply ErrorJSON(byte[] jsonBodyAsUTF8)
        {
            // Error replies still Accept the request; the failure shows only in the content type,
            // so the request is not retried.
            return new Reply(AcknowledgementKind.Accept, jsonBodyAsUTF8, new MessagePropertiesBuilder { ContentType = "application/vnd.lornetec.error+json"}.ToMessageProperties());
        }

        /// The content type of the reply will be set to 'application/vnd.lornetec.error+json'.
        /// Since this allows the user to encode more than just strings and dictionaries, only string is overloaded
        /// and the user is required to serialize their own versions JSON; The 'JSON' says that JSON will be sent,
        /// not that the method will serialize the body to JSON.
        public static Reply ErrorJSON(string jsonBody)
        {
            // The string must already be JSON; it is only encoded as UTF-8.
            return ErrorJSON((jsonBody.ToUtf8Bytes()).AssertNotNull());
        }

        /// <summary>
        /// Accept the request (and thus not retry) and reply with the given contents. IDictionary will
        /// be serialized to JSON and sent with a content type of 'application/vnd.lornetec.error+json'.
        /// </summary>
        public static Reply ErrorJSON(IDictionary<string, object> body)
        {
            return ErrorJSON(SerializeObjectForReply(body));
        }

        /// <summary>
        /// Accept the request (and thus not retry) and reply with the given contents. IDictionary will
        /// be serialized to JSON and sent with a content type of 'application/vnd.lornetec.error+json'.
        /// </summary>
        public static Reply ErrorJSON<TValues>(IDictionary<string, TValues> body)
        {
            return ErrorJSON(SerializeObjectForReply(body));
        }

        /// <summary>
        /// Accept the request (and thus not retry) and reply with the given contents. The object will
        /// be serialized to JSON and sent with a content type of 'application/vnd.lornetec.error+json'.
        /// </summary>
        public static Reply ErrorJSON<T>(T body)
        {
            return ErrorJSON(SerializeObjectForReply(body));
        }

        /// <summary>
        /// Accept the request (and thus not retry) and reply with the given contents. The object to be
        /// serialized should be passed as a UTF-8 encoded byte array, and it will
        /// be sent with a content type of 'application/json'.
        /// If you've previously got data in a string representation, serialize
        /// it with <c>ErrorRawJSON(s.ToUtf8Bytes())</c>. If you have an object,
        /// serialize it with <c>ErrorRawJSON(object.ToJSON())</c>.
        /// </summary>
        public static Reply ErrorRawJSON(byte[] jsonBodyAsUTF8)
        {
            // Same content type as SuccessRawJSON, so a caller receiving this cannot tell success
            // from error by content type alone.
            return new Reply(AcknowledgementKind.Accept, jsonBodyAsUTF8, new MessagePropertiesBuilder { ContentType = "application/json"}.ToMessageProperties());
        }

        /// The content type of the reply will be set to 'application/json'.
        /// Since this allows the user to encode more than just strings and dictionaries, only string is overloaded
        /// and the user is required to serialize their own versions JSON; The 'JSON' says that JSON will be sent,
        /// not that the method will serialize the body to JSON.
        public static Reply ErrorRawJSON(string jsonBody)
        {
            return ErrorRawJSON((jsonBody.ToUtf8Bytes()).AssertNotNull());
        }

        /// <summary>
        /// Accept the request (and thus not retry) and reply with the given contents. IDictionary will
        /// be serialized to JSON and sent with a content type of 'application/json'.
        /// </summary>
        public static Reply ErrorRawJSON(IDictionary<string, object> body)
        {
            return ErrorRawJSON(SerializeObjectForReply(body));
        }

        /// <summary>
        /// Accept the request (and thus not retry) and reply with the given contents. IDictionary will
        /// be serialized to JSON and sent with a content type of 'application/json'.
        /// </summary>
        public static Reply ErrorRawJSON<TValues>(IDictionary<string, TValues> body)
        {
            return ErrorRawJSON(SerializeObjectForReply(body));
        }

        /// <summary>
        /// Accept the request (and thus not retry) and reply with the given contents. The object will
        /// be serialized to JSON and sent with a content type of 'application/json'.
        /// </summary>
        public static Reply ErrorRawJSON<T>(T body)
        {
            return ErrorRawJSON(SerializeObjectForReply(body));
        }

        /// <summary>
        /// Accept the request (and thus not retry) and reply with the given contents.
        /// The content type of the reply will be set to 'application/vnd.lornetec.error+binary'.
        /// </summary>
        public static Reply ErrorBinary(byte[] body)
        {
            // Accepts the request just as ErrorJSON does; only the content type marks the reply as
            // an error.
            return new Reply(AcknowledgementKind.Accept, body, new MessagePropertiesBuilder {ContentType = "application/vnd.lornetec.error+binary"}.ToMessageProperties());
        }

        /// <summary>
        /// Send out a new message, as part of this RPC request.
        /// </summary>
        public Reply AndSend(Message message)
        {
            // Returns a new Reply and leaves this one unchanged, so chained calls build up the
            // list. For example, Success().AndSend(a).AndSend(b) carries [a, b] in that order.
            return new Reply(Acknowledgement, ReplyBody, ReplyProperties, this.followUpMessages.Append(message).ToArray());
        }

        public Reply.AcknowledgementKind Acknowledgement => this.acknowledgement;
        public byte[]? ReplyBody => this.replyBody;
        public MessageProperties? ReplyProperties => this.replyProperties;
        public IReadOnlyList<Message> FollowUpMessages => this.followUpMessages;

        private Reply(AcknowledgementKind acknowledgement, byte[]? replyBody, MessageProperties? replyProperties, IReadOnlyList<Message>? followUpMessages = null)
        {
            this.acknowledgement = acknowledgement;
            this.replyBody = replyBody;
            this.replyProperties = replyProperties;
            // The optional argument lets factories omit the list while FollowUpMessages stays
            // non-null.
            this.followUpMessages = followUpMessages ?? Array.Empty<Message>();
        }

        private static string SerializeObjectForReply<T>(T o)
        {
            // Newtonsoft defaults apply; a null body serializes to "null" and is still sent as a
            // reply.
            return JsonConvert.SerializeObject(o);
        }
    }
}
