using System;

namespace Lornetec.Ioc
{
    /// <summary>
    /// Manages the lifecycle of a registered IocContainer.
    /// Only intended to be used by top-level applications that create their own IocContainer.
    /// </summary>
    public static class IocContainerLifecycleManager
    {
        private static IocContainer s_registeredContainer;
        private static readonly object ContainerLock = new object();
        private static bool s_isDisposed;

        /// <summary>
        /// Registers an IocContainer to be owned and disposed by this lifecycle manager.
        /// </summary>
        /// <param name="container">The container to manage.</param>
        /// <exception cref="ArgumentNullException">If container is null.</exception>
        /// <exception cref="InvalidOperationException">If a container is already registered.</exception>
        public static void RegisterForDisposal(IocContainer container)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            lock (ContainerLock)
            {
                if (s_isDisposed)
                {
                    throw new InvalidOperationException("Cannot register container after disposal has occurred");
                }

                // Only one container may be owned at a time, and none after Dispose has run, since
                // s_isDisposed is never reset.
                if (s_registeredContainer != null)
                {
                    throw new InvalidOperationException("Container already registered. Dispose the existing container before registering a new one.");
                }

                s_registeredContainer = container;
                // Subscribed only after validation succeeds, so a rejected registration adds no
                // handler.
                AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
            }
        }

        /// <summary>
        /// Disposes the registered container and cleans up lifecycle management.
        /// Safe to call multiple times - subsequent calls are no-ops.
        /// </summary>
        public static void Dispose()
        {
            lock (ContainerLock)
            {
                if (s_isDisposed)
                    return;

                // Set before disposing, so a re-entrant call, for example from ProcessExit during
                // disposal, returns early.
                s_isDisposed = true;
                // Unsubscribes so the static event does not keep the handler alive after an
                // explicit Dispose.
                AppDomain.CurrentDomain.ProcessExit -= OnProcessExit;

                try
                {
                    s_registeredContainer?.Dispose();
                }
                catch
                {
                    // Best effort disposal for process exit scenario
                    // Don't throw - process is exiting anyway
                }
                finally
                {
                    // Cleared even when disposal throws, so the container is not referenced again.
                    s_registeredContainer = null;
                }
            }
        }

        private static void OnProcessExit(object sender, EventArgs e)
        {
            // Disposes at exit when the application did not call Dispose explicitly; otherwise it
            // does nothing.
            Dispose();
        }
    }
}
