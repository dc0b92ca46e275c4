using System.Text;
using Lornetec.AMQP;
using Lornetec.AMQP.Connections;
using Lornetec.AMQP.Consumers;
using Lornetec.AMQP.Consumers.RPC;
using Lornetec.Ioc;
using RabbitMQ.Client;
using Xunit;

namespace Lornetec.Runner.Tests;

/// <summary>
/// A controller against the real broker at LORNETEC_AMQP_URI (.ci/run starts one): it consumes and acknowledges,
/// replies to the reply-to queue, rejects what a failing handler could not answer, and stops. The requests are
/// published and the queues read with the plain RabbitMQ client, apart from the code under test.
/// In the runner collection because a failing handler is reported through Track, which reads the process
/// container that the runner harness starts.
/// </summary>
[Collection(RunnerCollection.Name)]
public sealed class AmqpBrokerTests : IDisposable
{
    private static readonly string BrokerUri = Environment.GetEnvironmentVariable("LORNETEC_AMQP_URI") ?? "amqp://guest:guest@localhost:5672/";
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
    private const string RoutingKey = "request";

    private readonly string _exchange = "tests.amqp." + Guid.NewGuid().ToString("N");
    private readonly IocContainer _container = new();
    private readonly IConnection _client;
    private readonly IModel _model;

    public AmqpBrokerTests()
    {
        _container.LoadAndStart(new AmqpModule());
        _client = new ConnectionFactory { Uri = new Uri(BrokerUri) }.CreateConnection();
        _model = _client.CreateModel();
        // Publisher confirms: a request counts as published once its queue holds it.
        _model.ConfirmSelect();
    }

    /// <summary>The shared queue an RPCConsumer declares by default (Subscription.Create names it so).</summary>
    private string RequestQueue => $"{_exchange}.{RoutingKey}";

    private sealed class TestController : AmqpController
    {
        public TestController(ConnectionBuilder connectionBuilder, string uriString, Consumer consumer)
            : base(connectionBuilder, uriString) => Consumer = consumer;

        protected override Consumer Consumer { get; set; }
    }

    private sealed class Handler(Func<Message, Reply> answer, int? concurrentTaskLimit = null) : ITaskHandler
    {
        public int Calls;
        public readonly TaskCompletionSource<Message> Handled = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public int? ConcurrentTaskLimit => concurrentTaskLimit;

        public Task<Reply> HandleAmqpMessage(Message message, CancellationToken cancellationToken)
        {
            Interlocked.Increment(ref Calls);
            Handled.TrySetResult(message);
            return Task.FromResult(answer(message));
        }
    }

    /// <summary>Starts a controller over an RPCConsumer and waits until its queue is bound.</summary>
    private async Task<TestController> Start(ITaskHandler handler)
    {
        var consumer = new RPCConsumer(_exchange, RoutingKey, handler);
        var subscribed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        consumer.Connected += (_, _) => subscribed.TrySetResult();
        var controller = new TestController(_container.Get<ConnectionBuilder>(), BrokerUri, consumer);
        controller.StartConsuming();
        await subscribed.Task.WaitAsync(Timeout);
        return controller;
    }

    private void Publish(string text, string? replyTo = null)
    {
        var properties = _model.CreateBasicProperties();
        if (replyTo != null)
        {
            properties.ReplyTo = replyTo;
            properties.CorrelationId = "request-1";
        }
        _model.BasicPublish(_exchange, RoutingKey, properties, Encoding.UTF8.GetBytes(text));
        _model.WaitForConfirmsOrDie(Timeout);
    }

    private QueueDeclareOk Queue(string name) => _model.QueueDeclarePassive(name);

    private async Task<BasicGetResult?> NextMessage(string queue)
    {
        var deadline = DateTime.UtcNow + Timeout;
        while (DateTime.UtcNow < deadline)
        {
            if (_model.BasicGet(queue, autoAck: true) is { } message)
                return message;
            await Task.Delay(50);
        }
        return null;
    }

    [Fact]
    public async Task A_request_is_consumed_and_acknowledged()
    {
        // One at a time: the acknowledgement goes out before the consumer looks at its stop token again.
        var handler = new Handler(_ => Reply.Success(), concurrentTaskLimit: 1);
        using var controller = await Start(handler);

        Publish("hello");
        var message = await handler.Handled.Task.WaitAsync(Timeout);
        await controller.StopConsuming();

        Assert.Equal("hello", Encoding.UTF8.GetString(message.Body));
        // An unacknowledged delivery would be back on the queue once the controller's channel closed.
        Assert.Equal(0u, Queue(RequestQueue).MessageCount);
        Assert.Equal(1, handler.Calls);
    }

    [Fact]
    public async Task An_rpc_reply_reaches_the_reply_to_queue()
    {
        var handler = new Handler(m => Reply.SuccessJSON(new { length = Encoding.UTF8.GetString(m.Body).Length }));
        using var controller = await Start(handler);
        var replyQueue = _model.QueueDeclare().QueueName;

        Publish("hello, broker", replyTo: replyQueue);
        var reply = await NextMessage(replyQueue);
        await controller.StopConsuming();

        Assert.NotNull(reply);
        Assert.Equal("{\"length\":13}", Encoding.UTF8.GetString(reply.Body));
        Assert.Equal("application/vnd.lornetec.reply+json", reply.BasicProperties.ContentType);
        Assert.Equal("request-1", reply.BasicProperties.CorrelationId);
        Assert.Equal(0u, Queue(RequestQueue).MessageCount);
    }

    [Fact]
    public async Task A_handler_that_throws_has_its_request_rejected_and_destroyed_without_a_reply()
    {
        var handler = new Handler(_ => throw new InvalidOperationException("handler failed"), concurrentTaskLimit: 1);
        using var controller = await Start(handler);
        var replyQueue = _model.QueueDeclare().QueueName;

        Publish("hello", replyTo: replyQueue);
        await handler.Handled.Task.WaitAsync(Timeout);
        await controller.StopConsuming();

        // Neither requeued (it would be handled again, or be back on the queue) nor answered.
        Assert.Equal(1, handler.Calls);
        Assert.Equal(0u, Queue(RequestQueue).MessageCount);
        Assert.Equal(0u, Queue(replyQueue).MessageCount);
    }

    [Fact]
    public async Task StopConsuming_ends_the_consumer()
    {
        var handler = new Handler(_ => Reply.Success());
        // Not disposed: disposing waits on StopConsuming, which is what this test times.
        var controller = await Start(handler);
        Assert.Equal(1u, Queue(RequestQueue).ConsumerCount);

        await controller.StopConsuming().WaitAsync(Timeout);
        Publish("after the stop");

        var queue = Queue(RequestQueue);
        Assert.Equal(0u, queue.ConsumerCount);
        Assert.Equal(1u, queue.MessageCount);
        Assert.Equal(0, handler.Calls);
    }

    public void Dispose()
    {
        _model.QueueDelete(RequestQueue);
        _model.ExchangeDelete(_exchange);
        _client.Dispose();
        _container.Dispose();
    }
}
