/*
 * Wraps an Autofac ContainerBuilder and the lifetime scope built from it. Callers first Load
 * modules or register through Builder, then call Start once to build the scope, which the Get and
 * Resolve methods read. StartChildScope makes a nested IocContainer whose builder feeds a child
 * Autofac scope and whose Parent points back here. The static instance and disposal share one
 * lock, and disposing that instance clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Autofac.Core;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Extensions;

using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Ioc
{
    public class IocContainer : LockableDisposableBase, IAsyncDisposable
    {
        // Singleton Container
        private static readonly object SingletonSynchronizationObject = new object();
        private static IocContainer _singletonInstance = null;

        // IocContainer may be a child scope of another IocContainer
        private IocContainer _parent;

        public readonly ContainerBuilder Builder;

        //  IOC Container
        private ILifetimeScope _lifetimeScope;

        #region Geters Seters
        [Obsolete("IocContainer should not be used as a singleton. If you need access to the container, inject it instead.")]
        public static IocContainer Instance
        {
            get
            {
                lock (SingletonSynchronizationObject)
                {
                    // The created container has no scope until Start is called on it.
                    return _singletonInstance ?? (_singletonInstance = new IocContainer());
                }
            }
        }

        public IocContainer Parent
        {
            get => _parent;
            private set => _parent = value;
        }

        /// <summary>
        /// Follows Parent links upward; a container without a parent is its own root.
        /// </summary>
        public IocContainer Root => Parent?.Root ?? this;

        #endregion

        public IocContainer(ContainerBuilder builder = null)
        {
            Builder = builder ?? new ContainerBuilder();
        }

        /// <summary>
        /// _lifetimeScope is set only by Start or StartChildScope, so this throws on a container
        /// that was only loaded.
        /// </summary>
        public ILifetimeScope Scope => _lifetimeScope ?? throw new InvalidOperationException("IocContainer has not been started.");

        public async ValueTask DisposeAsync()
        {
            await DisposeAsyncCore();
            GC.SuppressFinalize(this);
        }

        public void Load(params BaseIocModule[] modules)
        {
            // Each module's dependencies are registered before the module, and each module type
            // only once: if A and B both depend on C, Load(A, B) registers C, A, B.
            GetUniqueModules(modules).ForEach(module => module.Register(this));
            // Lets components take IocContainer as a dependency; in a child scope this is the
            // child container.
            Builder.RegisterInstance(this);
        }

        private static IEnumerable<BaseIocModule> GetUniqueModules(IEnumerable<BaseIocModule> modules)
        {
            var visitedTypes = new HashSet<Type>();
            // HashSet.Add returns false for a type already seen, so only the first module of each
            // runtime type passes; the set is new per call, so this holds within one Load only.
            return modules
                .SelectMany(CollectDependencies)
                .Where(module => visitedTypes.Add(module.GetType()));
        }

        private static IEnumerable<BaseIocModule> CollectDependencies(BaseIocModule module)
        {
            return module.Dependencies.SelectMany(CollectDependencies).Concat(new[] { module });
        }

        public void Start()
        {
            Assert.That(_lifetimeScope == null, "IocContainer is already started!");
            // Registrations added to Builder after this point do not reach the built scope.
            _lifetimeScope = Builder.Build();
        }

        // ReSharper disable once UnusedMember.Global
        public void LoadAndStart(params BaseIocModule[] modules)
        {
            Load(modules);
            Start();
        }

        public IocContainer StartChildScope(params BaseIocModule[] modules)
        {
            return StartChildScope(null, modules);
        }

        /// <summary>
        /// Allows you to provide changes to builder but you need to register IOC container yourself
        /// </summary>
        /// <param name="containerBuilderInterceptor"></param>
        /// <param name="modules"></param>
        /// <returns></returns>
        public IocContainer StartChildScope(Func<ContainerBuilder, ContainerBuilder> containerBuilderInterceptor, params BaseIocModule[] modules)
        {
            Assert.That(_lifetimeScope != null, "_lifetimeScope is not null");
            IocContainer childContainer = null;
            var scope = _lifetimeScope.BeginLifetimeScope(builder =>
            {
                // If the interceptor returns null, the builder Autofac supplied is used.
                builder = containerBuilderInterceptor?.Invoke(builder) ?? builder;
                // The child's Builder is the new scope's builder, so its modules' registrations
                // are seen only in that scope and its descendants.
                childContainer = new IocContainer(builder)
                {
                    Parent = this
                };
                childContainer.Load(modules);
            });
            // BeginLifetimeScope runs the configuration action before returning, so childContainer
            // is already set here; the scope itself is only known once the call returns.
            childContainer._lifetimeScope = scope;
            return childContainer;
        }

        public IocContainer StartChildScope(Action<ContainerBuilder> registrations)
        {
            return StartChildScope(
                builder =>
                {
                    registrations(builder);
                    return builder;
                });
        }

        public T Get<T>()
        {
            return _lifetimeScope.Resolve<T>();
        }

        public object Get(Type type)
        {
            return _lifetimeScope.Resolve(type);
        }

        public T Get<T>(string key)
        {
            return _lifetimeScope.ResolveKeyed<T>(key);
        }

        [Obsolete("This method immediately loses track of the created child scope, and therefore should not be used.")]
        public T GetWithChildScope<T>(Action<ContainerBuilder> registrations = null)
        {
            // The new child scope is neither stored nor disposed by this container.
            return registrations != null
                ? _lifetimeScope.BeginLifetimeScope(registrations).Resolve<T>()
                : _lifetimeScope.BeginLifetimeScope().Resolve<T>();
        }

        public T Resolve<T>(params Parameter[] parameters) => _lifetimeScope.Resolve<T>(parameters);

        protected override void PerformDispose(bool disposing)
        {
            lock (SingletonSynchronizationObject)
            {
                // Clearing the static field means the next Instance read creates a new container.
                if (this == _singletonInstance)
                {
                    _lifetimeScope?.Dispose();
                    _singletonInstance = null;
                    return;
                }
            }

            _lifetimeScope?.Dispose();
        }

        protected virtual async ValueTask DisposeAsyncCore()
        {
            // The singleton has to take the synchronous path, the only one that resets
            // _singletonInstance.
            lock (SingletonSynchronizationObject)
            {
                Assert.That(this != _singletonInstance, "Singleton IoC container must be disposed synchronously!");
            }

            if (_lifetimeScope != null)
            {
                await _lifetimeScope.DisposeAsync();
            }
        }
    }
}
