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


        public SimpleAutofacDependencyResolver(ILifetimeScope container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public IDependencyScope BeginScope()
        {
            return new SimpleAutofacDependencyResolver(_container.BeginLifetimeScope());
        }

        public object? GetService(Type serviceType)
        {
            return _container.TryResolve(serviceType, out object? result) ? result : null;
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            var enumerableType = typeof(IEnumerable<>).MakeGenericType(serviceType);
#pragma warning disable CS8605 // Cast may return null, Autofac uses an extension helper for enumerable generics.
            return (IEnumerable<object>)_container.ResolveOptional(enumerableType);
#pragma warning restore CS8605
        }

        public void Dispose()
        {
            // The Autofac container will automatically dispose child containers.
            GC.SuppressFinalize(this);
        }
    }
}
