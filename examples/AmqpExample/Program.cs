// The caller's part of an RPC over AMQP: a controller whose consumer is the library's RPCConsumer, with a task
// handler that answers each request with the length of its text; one request published with a reply-to queue,
// the reply printed, then the controller stopped. The broker comes from LORNETEC_AMQP_URI.
//   LORNETEC_AMQP_URI=amqp://guest:guest@localhost:5672/ dotnet run --project examples/AmqpExample -- "hello, broker"
using System.Text;
using Lornetec.AMQP;
using Lornetec.AMQP.Connections;
using Lornetec.AMQP.Consumers;
using Lornetec.AMQP.Consumers.RPC;
using Lornetec.Ioc;
using Lornetec.Monitoring;
using RabbitMQ.Client;

const string Exchange = "amqp-example";
const string RoutingKey = "text.length";
var uri = Environment.GetEnvironmentVariable("LORNETEC_AMQP_URI") ?? "amqp://guest:guest@localhost:5672/";
var text = args.Length > 0 ? args[0] : "hello, broker";

// Warnings and errors of the library (connection failures, a failing handler) go to the console.
log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(Program).Assembly));
((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository(typeof(Program).Assembly)).Root.Level = log4net.Core.Level.Warn;

// The process container: the library's module gives the ConnectionBuilder, tracking is where the library reports errors.
using var container = IocContainer.Instance;
container.LoadAndStart(new AmqpModule(), new TrackingModule());
var connectionBuilder = container.Get<ConnectionBuilder>();

var consumer = new RPCConsumer(Exchange, RoutingKey, new TextLengthHandler());
var subscribed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
consumer.Connected += (_, _) => subscribed.TrySetResult();
using var controller = new ExampleController(connectionBuilder, uri, consumer);
controller.StartConsuming();

using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
try
{
    await subscribed.Task.WaitAsync(timeout.Token);

    // The requester: a private queue of its own for the reply, the request sent with that queue as its reply-to.
    using var connection = connectionBuilder.FromUri(new Uri(uri));
    using var channel = connection.OpenChannel();
    using var replies = channel.SubscribeTo(Exchange + ".replies", Guid.NewGuid().ToString("N"), useSharedQueue: false, recoverWhenQueueDeleted: false);
    var properties = new MessagePropertiesBuilder
    {
        ReplyTo = new PublicationAddress(ExchangeType.Topic, replies.Exchange, replies.RoutingKey),
        CorrelationID = Guid.NewGuid().ToString("N"),
    };
    channel.Send(new Message(Encoding.UTF8.GetBytes(text), properties.ToMessageProperties(), new MessageRoutingInformation(Exchange, RoutingKey)));
    Console.WriteLine($"request: \"{text}\"");

    var reply = await replies.NextMessage(timeout.Token);
    channel.Accept(reply);
    Console.WriteLine($"reply: {Encoding.UTF8.GetString(reply.Body)} ({reply.Properties.ContentType})");
}
catch (OperationCanceledException)
{
    Console.Error.WriteLine($"no answer within 30 s from the broker at {uri} (is it running? LORNETEC_AMQP_URI sets its address)");
    return 1;
}

await controller.StopConsuming();
Console.WriteLine("stopped");
return 0;

/// <summary>The controller the library leaves to its caller: it only names the consumer.</summary>
internal sealed class ExampleController : AmqpController
{
    public ExampleController(ConnectionBuilder connectionBuilder, string uriString, Consumer consumer)
        : base(connectionBuilder, uriString)
    {
        Consumer = consumer;
    }

    protected override Consumer Consumer { get; set; }
}

/// <summary>Answers each request with the length of the text it was sent, as a JSON reply.</summary>
internal sealed class TextLengthHandler : ITaskHandler
{
    public int? ConcurrentTaskLimit => null;

    public Task<Reply> HandleAmqpMessage(Message message, CancellationToken cancellationToken)
        => Task.FromResult(Reply.SuccessJSON(new { length = Encoding.UTF8.GetString(message.Body).Length }));
}
