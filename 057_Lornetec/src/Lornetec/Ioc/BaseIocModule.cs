using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Ioc
{
    /// <summary>
    /// Base class for modules loaded into the container. Subclasses need to override the Register()
    /// method in order to register their dependencies with the container.
    /// </summary>
    public abstract class BaseIocModule
    {
        #region Dependencies

        /// <summary>
        /// How the dependencies are stored internally. Subclasses should use setters of the
        /// <see name="Dependencies"/> property to avoid modifying this directly.
        /// </summary>
        private readonly IReadOnlyCollection<BaseIocModule> _dependencies;

        /// <summary>
        /// Modules that this module depends on. Any dependent modules will be registered with the
        /// container too. If other modules also depend on the same module, it will only be
        /// registered/initialized once, and before the other modules are.
        /// </summary>
        public virtual IReadOnlyCollection<BaseIocModule> Dependencies => _dependencies;

        /// <summary>
        /// Constructor for default module with no dependencies.
        /// </summary>
        protected BaseIocModule()
        {
            // An empty list, so Dependencies is never null for modules without dependencies.
            _dependencies = new List<BaseIocModule>();
        }

        /// <summary>
        /// Constructor for a module with dependencies.
        /// </summary>
        protected BaseIocModule(IEnumerable<BaseIocModule> dependencies)
        {
            _dependencies = new List<BaseIocModule>();
            // Replaces the empty list assigned just above. The modules given here are registered
            // before this one, and each module type only once across a Load.
            _dependencies = dependencies.AsList();
        }

        #endregion

        #region Method Declarations

        /// <summary>
        /// Called on container initialization allowing the module to register its components
        /// against the container.
        /// </summary>
        public abstract void Register(IocContainer container);

        #endregion
    }
}
