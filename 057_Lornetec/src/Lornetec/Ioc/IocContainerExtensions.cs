/*
 * Extension methods that add Autofac registrations to an IocContainer's Builder, or to a
 * ContainerBuilder directly, named after the lifetime they set. Singleton registrations share one
 * instance across the container and its nested scopes, transient ones build a new instance on
 * every resolve, and per-lifetime ones build one per lifetime scope. They only take effect when
 * called before the builder is built by Start, or inside StartChildScope's configuration.
 */
using System;
using Autofac;

namespace Lornetec.Ioc
{
    public static class IocContainerExtensions
    {
        #region Singleton Registration

        public static void RegisterSingleton<TBase, TImpl>(this IocContainer container)
            where TImpl : TBase
        {
            container.Builder.RegisterType<TImpl>().As<TBase>().SingleInstance();
        }

        /// <summary>
        /// Without As, the type is exposed only as itself.
        /// </summary>
        public static void RegisterSingleton<T>(this IocContainer container)
        {
            container.Builder.RegisterType<T>().SingleInstance();
        }

        public static void RegisterSingletonAsImplementedInterfaces<T>(this IocContainer container)
        {
            // As<T> keeps T resolvable, since naming services through AsImplementedInterfaces
            // would otherwise drop the default self registration.
            container.Builder.RegisterType<T>().As<T>().AsImplementedInterfaces().SingleInstance();
        }

        public static void RegisterSingleton<TBase, TImpl>(this IocContainer container, string key)
            where TImpl : TBase
        {
            // Resolvable through IocContainer.Get<T>(key), which takes string keys.
            container.Builder.RegisterType<TImpl>().Keyed<TBase>(key).SingleInstance();
        }

        public static void RegisterSingleton<TBase, TImpl, TKey>(this IocContainer container, TKey key)
            where TImpl : TBase
        {
            // Keys of other types must be resolved through Scope, since IocContainer.Get accepts
            // only string keys.
            container.Builder.RegisterType<TImpl>().Keyed<TBase>(key).SingleInstance();
        }

        public static void RegisterSingleton<T>(this IocContainer container, Func<T> factoryFunction)
        {
            // The factory runs on the first resolve, and its result is reused afterward.
            container.Builder.Register(_ => factoryFunction()).As<T>().SingleInstance();
        }

        public static void RegisterSingleton<T>(this IocContainer container, Func<IComponentContext, T> factoryFunction)
        {
            container.Builder.Register(ctx => factoryFunction(ctx)).As<T>().SingleInstance();
        }

        public static void RegisterSingleton<TBase, TImpl>(this IocContainer container, Func<TImpl> factoryFunction) where TImpl : TBase
        {
            // Only TBase is exposed by this call, not TImpl.
            container.Builder.Register(_ => factoryFunction()).As<TBase>().SingleInstance();
        }

        #endregion

        #region Transient Registration

        public static void RegisterTransient<TBase, TImpl>(this IocContainer container)
            where TImpl : TBase
        {
            container.Builder.RegisterType<TImpl>().As<TBase>().InstancePerDependency();
        }

        public static void RegisterTransient<T>(this IocContainer container)
        {
            container.Builder.RegisterType<T>().InstancePerDependency();
        }

        #endregion

        #region Per Lifetime Registration

        public static void RegisterPerLifetime<T>(this IocContainer container)
        {
            container.Builder.RegisterType<T>().InstancePerLifetimeScope();
        }

        public static void RegisterPerLifetime<TBase, TImpl>(this IocContainer container)
            where TImpl : TBase
        {
            // Forwards to the ContainerBuilder overload below.
            RegisterPerLifetime<TBase, TImpl>(container.Builder);
        }

        public static void RegisterPerLifetime<T>(this ContainerBuilder builder)
        {
            builder.RegisterType<T>().InstancePerLifetimeScope();
        }

        public static void RegisterPerLifetime<TBase, TImpl>(this ContainerBuilder containerBuilder)
            where TImpl : TBase
        {
            containerBuilder.RegisterType<TImpl>().As<TBase>().InstancePerLifetimeScope();
        }

        public static void RegisterSingleton<TBase, TImpl>(this ContainerBuilder builder)
            where TImpl : TBase
        {
            builder.RegisterType<TImpl>().As<TBase>().SingleInstance();
        }

        public static void RegisterSingleton<T>(this ContainerBuilder builder)
        {
            builder.RegisterType<T>().SingleInstance();
        }

        public static void RegisterPerLifetime<T>(this IocContainer container, Func<T> factory)
        {
            // The service type is T, the factory's return type, with one result per lifetime
            // scope.
            container.Builder.Register(_ => factory()).InstancePerLifetimeScope();
        }

        public static void RegisterPerLifetimeAsImplementedInterfaces<T>(this IocContainer container)
        {
            container.Builder.RegisterType<T>().As<T>().AsImplementedInterfaces().InstancePerLifetimeScope();
        }

        #endregion

        public static Autofac.Builder.IRegistrationBuilder<T, Autofac.Builder.ConcreteReflectionActivatorData, Autofac.Builder.SingleRegistrationStyle> RegisterType<T>(this IocContainer container)
        {
            // Returns the Autofac registration builder so callers can chain further settings such
            // as a lifetime or service type.
            return container.Builder.RegisterType<T>();
        }

        public static void RegisterBuilderCallback(this IocContainer container, Action<Autofac.ILifetimeScope> buildCallback)
        {
            // Autofac runs the callback with the built scope once Builder has been built.
            container.Builder.RegisterBuildCallback(buildCallback);
        }
    }
}
