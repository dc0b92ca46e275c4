/*
 * Tests the consumer library's in-memory rules by building objects directly. Two small nested
 * types supply a concrete consumer and task handler. The Delivered helper makes a message without
 * a channel. Hand-built BasicDeliverEventArgs go through ToMessage to check how broker deliveries
 * map to messages. No test shares state; each creates its own builder, consumers, responses and
 * messages.
 */
using System.Text;
using Lornetec.AMQP.Connections;
using Lornetec.AMQP.Consumers;
using Lornetec.AMQP.Consumers.RPC;
using Lornetec.AMQP.Helpers;
using Lornetec.AMQP.Internal;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Xunit;
using BasicProperties = RabbitMQ.Client.Framing.BasicProperties;

namespace Lornetec.Runner.Tests;

// Consumer-side rules that run without a broker: group ordering, the fluent Response, RPC queueing
// modes and how broker deliveries become messages.
public class AmqpConsumerRulesTests
{
    /// <summary>
    /// Its consume step finishes at once, so instances serve only as distinct consumer objects for
    /// the group builder.
    /// </summary>
    private sealed class IdleConsumer : Consumer
    {
        protected override Task ConsumeFromConnection(Connection connection, CancellationToken cancellationToken)
            => Task.CompletedTask;
    }

    /// <summary>
    /// Returns a successful reply for every message; only its ConcurrentTaskLimit matters to the
    /// RPC test.
    /// </summary>
    private sealed class NoReplyHandler : ITaskHandler
    {
        public int? ConcurrentTaskLimit { get; init; }

        public Task<Reply> HandleAmqpMessage(Message message, CancellationToken cancellationToken)
            => Task.FromResult(Reply.Success());
    }

    /// <summary>
    /// The body is the UTF-8 bytes of "{}" and routing uses exchange "ex" and key "rk"; the other
    /// arguments are fixed, so each test depends only on the properties passed in.
    /// </summary>
    private static DeliveredMessage Delivered(MessageProperties properties)
        => new DeliveredMessage(Encoding.UTF8.GetBytes("{}"), properties, new MessageRoutingInformation("ex", "rk"), 7, false);

    [Fact]
    public void Group_builder_keeps_first_added_order_and_moves_a_readded_consumer_to_the_end()
    {
        var a = new IdleConsumer();
        var b = new IdleConsumer();
        var c = new IdleConsumer();
        var builder = new ConsumerGroupBuilder();

        // Add reports true for a consumer not yet present; re-adding a present one returns false
        // and leaves its position alone, so the list stays a, b, c.
        Assert.True(builder.Add(a));
        builder.Add(b, c);
        Assert.False(builder.Add(a));
        Assert.Equal(new Consumer[] { a, b, c }, builder.ToList());

        // After Remove, the next Add appends a at the end, and ToConsumerGroup keeps that b, c, a
        // order.
        Assert.True(builder.Remove(a));
        builder.Add(a);

        Assert.Equal(new Consumer[] { b, c, a }, builder.ToConsumerGroup().Consumers);
    }

    [Fact]
    public void Group_builder_rejects_a_null_consumer_and_stays_empty()
    {
        // A null anywhere in the constructor's sequence throws, even when it follows a valid
        // consumer.
        Assert.Throws<ArgumentNullException>(() => new ConsumerGroupBuilder(consumers: new Consumer[] { new IdleConsumer(), null! }));
        Assert.False(new ConsumerGroupBuilder().Contains(null!));
    }

    [Fact]
    public void Rpc_consumer_takes_queue_sharing_from_its_mode_and_the_limit_from_its_handler()
    {
        // With no mode argument the consumer uses a shared queue, and the handler's unset limit
        // stays null.
        var shared = new RPCConsumer("ex", "rk", new NoReplyHandler());
        // Exclusive mode gives a queue of its own that is recreated if deleted, and the handler's
        // limit of 3 becomes the consumer's concurrent processing limit.
        var exclusive = new RPCConsumer("ex", "rk", new NoReplyHandler { ConcurrentTaskLimit = 3 }, RPCConsumer.QueueingMode.UseExclusiveQueueAndReceiveAllMessages);

        Assert.True(shared.QueueIsShared);
        Assert.False(exclusive.QueueIsShared);
        Assert.True(exclusive.RecoversWhenQueueDeleted);
        Assert.Equal(3, exclusive.ConcurrentMessageProcessingLimit);
        Assert.Null(shared.ConcurrentMessageProcessingLimit);
    }

    [Fact]
    public void Response_is_immutable_and_carries_stop_behaviour_through_later_calls()
    {
        var message = Delivered(new MessagePropertiesBuilder().ToMessageProperties());
        var empty = new Response();

        // Each call returns a new Response: stopping with letActiveMessageHandlersFinish false and
        // then accepting adds one channel action and the cancel-handlers consumer action, while
        // empty stays unchanged.
        var stopped = empty.AndStopConsuming(letActiveMessageHandlersFinish: false).Accept(message);

        Assert.Empty(empty.ChannelActionSequence);
        Assert.Null(empty.ConsumerAction);
        Assert.Single(stopped.ChannelActionSequence);
        Assert.Equal(Response.ConsumerActionKind.StopConsumingAndCancelActiveMessageHandlers, stopped.ConsumerAction);
    }

    [Fact]
    public void Reply_to_a_message_without_reply_address_fails_when_built()
    {
        var message = Delivered(new MessagePropertiesBuilder().ToMessageProperties());

        // The message's properties carry no reply address, so building the reply throws instead of
        // returning a Response.
        Assert.Throws<InvalidOperationException>(() =>
            new Response().ReplyTo(message, Array.Empty<byte>(), new MessagePropertiesBuilder().ToMessageProperties()));
    }

    [Fact]
    public void Message_priority_above_nine_is_rejected()
    {
        // The fifth argument, 10, is the priority the test name calls above nine; ThrowsAny lets
        // any exception type pass.
        Assert.ThrowsAny<Exception>(() => new MessageProperties(null, null, null, true, 10, null, null, null));
    }

    [Fact]
    public void Delivery_maps_present_properties_and_leaves_absent_ones_null()
    {
        var properties = new BasicProperties
        {
            ContentType = "application/json",
            CorrelationId = "corr-1",
            Timestamp = new AmqpTimestamp(1_600_000_000),
        };
        // Arguments are consumer tag, delivery tag 42, redelivered true, exchange, routing key,
        // properties and body; Priority and ReplyTo are left unset on the properties.
        var args = new BasicDeliverEventArgs("tag", 42, true, "exchange", "key", properties, Encoding.UTF8.GetBytes("body"));

        var message = args.ToMessage();

        Assert.Equal("application/json", message.Properties.ContentType);
        Assert.Equal("corr-1", message.Properties.CorrelationID);
        // AmqpTimestamp holds Unix seconds, and the mapped Timestamp is the matching DateTime in
        // UTC.
        Assert.Equal(new DateTime(2020, 9, 13, 12, 26, 40, DateTimeKind.Utc), message.Properties.Timestamp);
        Assert.Null(message.Properties.Priority);
        Assert.Null(message.Properties.ReplyTo);
        Assert.Equal(42UL, message.DeliveryTag);
        Assert.True(message.Redelivered);
        Assert.Equal("key", message.RoutingInformation.RoutingKey);
    }

    [Fact]
    public void Delivered_utf8_body_reads_back_unchanged()
    {
        // The string holds multi-byte UTF-8 characters, so the body must be decoded as UTF-8 to
        // match.
        var args = new BasicDeliverEventArgs("tag", 1, false, "exchange", "key", new BasicProperties(), Encoding.UTF8.GetBytes("Zürich – 東京"));

        Assert.Equal("Zürich – 東京", args.ToMessage().GetMessageBodyAsString());
    }
}
