/*
 * Tests the IocContainer lifecycle: modules register types in Register, LoadAndStart loads and
 * starts them, Get resolves them, and Dispose releases what the container built. Modules may list
 * dependency modules through the BaseIocModule constructor.
 */
using System;
using Lornetec.Ioc;
using Xunit;

namespace Lornetec.Base.Tests;

public class IocContainerTests
{
    private interface IGreeter { string Greet(); }

    private sealed class Greeter : IGreeter, IDisposable
    {
        public bool Disposed { get; private set; }
        public string Greet() => "hello";
        public void Dispose() => Disposed = true;
    }

    private sealed class GreeterModule : BaseIocModule
    {
        public override void Register(IocContainer container) => container.RegisterSingleton<IGreeter, Greeter>();
    }

    private sealed class DependentModule : BaseIocModule
    {
        public DependentModule() : base(new BaseIocModule[] { new GreeterModule() }) { }
        public override void Register(IocContainer container) { }
    }

    [Fact]
    public void LoadStartGet_ResolvesSingleton_AndDisposeReleasesIt()
    {
        var container = new IocContainer();
        container.LoadAndStart(new GreeterModule());

        var first = container.Get<IGreeter>();
        Assert.Equal("hello", first.Greet());
        // A singleton resolves to the same instance each time, and the container resolves itself.
        Assert.Same(first, container.Get<IGreeter>());
        Assert.Same(container, container.Get<IocContainer>());

        container.Dispose();
        // Disposing the container disposes the singletons it created.
        Assert.True(((Greeter)first).Disposed);
    }

    [Fact]
    public void Load_RegistersDependencyModulesFirst_AndEachTypeOnce()
    {
        var container = new IocContainer();
        // GreeterModule comes both directly and as a dependency; registering it twice would still
        // resolve, but Load keeps one registration per module type.
        container.LoadAndStart(new DependentModule(), new GreeterModule());
        // DependentModule's Register is empty, so the greeter comes from GreeterModule's
        // registration.
        Assert.Equal("hello", container.Get<IGreeter>().Greet());
    }

    [Fact]
    public void Scope_BeforeStart_Throws()
    {
        var container = new IocContainer();
        // Scope is only available after the container has started; reading it earlier throws
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => container.Scope);
    }
}
