using System;
using System.Collections.Generic;
using System.Web.Http.Dependencies;
using Autofac;

#nullable enable
namespace Lornetec.HttpListener.HttpListener
{
    public class SimpleAutofacDependencyResolver : IDependencyResolver
    {
        private readonly ILifetimeScope _container;
        // True when the wrapped lifetime scope was created by BeginScope and belongs to this instance.
        private bool _ownsScope;

        public SimpleAutofacDependencyResolver(ILifetimeScope container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public IDependencyScope BeginScope()
        {
            // Each request gets a child lifetime scope, and per-request components are disposed
            // with it. SingleInstance registrations still come from the root.
            return new SimpleAutofacDependencyResolver(_container.BeginLifetimeScope()) { _ownsScope = true };
        }

        public object? GetService(Type serviceType)
        {
            // Returns null for unregistered types, as Web API expects, instead of throwing.
            return _container.TryResolve(serviceType, out object? result) ? result : null;
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            var enumerableType = typeof(IEnumerable<>).MakeGenericType(serviceType);
#pragma warning disable CS8605 // Cast may return null, Autofac uses an extension helper for enumerable generics.
            // Resolving IEnumerable<T> uses Autofac's implicit collection support, giving all
            // registrations of the type.
            return (IEnumerable<object>)_container.ResolveOptional(enumerableType);
#pragma warning restore CS8605
        }

        public void Dispose()
        {
            // Only a child lifetime scope from BeginScope is disposed; the caller's root container is not.
            if (_ownsScope)
            {
                _container.Dispose();
            }
            GC.SuppressFinalize(this);
        }
    }
}
