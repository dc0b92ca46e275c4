/*
 * Tests ExceptionsPubSub, which turns request calls into events. RequestHandling raises
 * HandlingRequested with the exception and a log level, while RequestHandlingAccessViolation
 * raises HandlingAccessViolationRequested instead. Subscribers receive an
 * ExceptionRequestedEventArgs, and with none attached the call returns without throwing.
 */
using System;
using Lornetec.ExceptionHandling;
using Xunit;

namespace Lornetec.Base.Tests;

public class ExceptionsPubSubTests
{
    [Fact]
    public void RequestHandling_DeliversExceptionAndLevelToSubscriber()
    {
        var pubSub = new ExceptionsPubSub();
        ExceptionRequestedEventArgs received = null;
        pubSub.HandlingRequested += (_, args) => received = args;

        var error = new InvalidOperationException("boom");
        // The event is raised before RequestHandling returns, so received is already set when the
        // assertions run.
        pubSub.RequestHandling(error, LogLevel.Major);

        Assert.Same(error, received.Exception);
        Assert.Equal(LogLevel.Major, received.LogLevel);
    }

    [Fact]
    public void RequestHandling_DefaultsToError()
    {
        var pubSub = new ExceptionsPubSub();
        LogLevel? level = null;
        pubSub.HandlingRequested += (_, args) => level = args.LogLevel;

        // With no level given, the event carries LogLevel.Error.
        pubSub.RequestHandling(new Exception());

        Assert.Equal(LogLevel.Error, level);
    }

    [Fact]
    public void AccessViolationRequest_CarriesNoLevel_AndGoesToItsOwnEvent()
    {
        var pubSub = new ExceptionsPubSub();
        bool plainRaised = false;
        ExceptionRequestedEventArgs received = null;
        pubSub.HandlingRequested += (_, _) => plainRaised = true;
        pubSub.HandlingAccessViolationRequested += (_, args) => received = args;

        // Only the access violation event fires, and its args carry no log level.
        pubSub.RequestHandlingAccessViolation(new AccessViolationException());

        Assert.False(plainRaised);
        Assert.Null(received.LogLevel);
    }

    [Fact]
    public void RequestHandling_WithoutSubscriber_IsDropped()
    {
        var pubSub = new ExceptionsPubSub();
        // No handler is attached, and the call must simply return.
        pubSub.RequestHandling(new Exception());
    }
}
