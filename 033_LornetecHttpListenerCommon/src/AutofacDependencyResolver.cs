using System;
using System.Collections.Generic;
using System.Web.Http.Dependencies;
using Autofac;

namespace Lornetec.HttpListener.Common
{
    /// <summary>
    /// Implementation of IDependencyResolver for Autofac container
    /// </summary>
    public class AutofacDependencyResolver : IDependencyResolver
    {
        /// <summary>
        /// Root container for the resolver built by the caller, or a child lifetime scope when this
        /// instance comes from BeginScope.
        /// </summary>
        private readonly ILifetimeScope _container;

        /// <summary>
        /// True when the wrapped lifetime scope was created by BeginScope and belongs to this instance.
        /// </summary>
        private bool _ownsScope;

        /// <summary>
        /// Creates a new AutofacDependencyResolver with the specified container.
        /// </summary>
        /// <param name="container">The container that this resolver should resolve dependencies from.</param>
        public AutofacDependencyResolver(ILifetimeScope container)
        {
            _container = container ?? throw new ArgumentNullException("container");
        }

        /// <summary>
        /// Starts a resolution scope.
        /// </summary>
        /// <returns>A dependency scope instance that can be used to resolve services.</returns>
        public IDependencyScope BeginScope()
        {
            // Each scope gets its own child lifetime scope, so per-request components are created
            // in it rather than in the root container.
            var scope = new AutofacDependencyResolver(_container.BeginLifetimeScope());
            scope._ownsScope = true;
            return scope;
        }

        /// <summary>
        /// Tries to resolve a service instance.
        /// </summary>
        /// <param name="serviceType">The type of the requested service.</param>
        /// <returns>The requested service instance.</returns>
        public object GetService(Type serviceType)
        {
            // TryResolve keeps unregistered types from throwing; Web API expects null here so it
            // can fall back to its default services.
            if (!_container.TryResolve(serviceType, out object result))
            {
                return null;
            }
            return result;
        }

        /// <summary>
        /// Tries to resolve a collection of service instances.
        /// </summary>
        /// <param name="serviceType">The type of the requested services.</param>
        /// <returns>The requested services.</returns>
        public IEnumerable<object> GetServices(Type serviceType)
        {
            // Asks Autofac for IEnumerable<serviceType>, which yields every registration of that
            // type and an empty sequence when there are none.
            return (IEnumerable<object>)_container.ResolveOptional(typeof(IEnumerable<>).MakeGenericType(serviceType));
        }

        /// <summary>
        /// Disposes a child lifetime scope owned by this resolver and suppresses finalization.
        /// </summary>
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
