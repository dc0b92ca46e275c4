/*
 * Each builder creates a child IoC scope holding the outer CompareSelectorViewModel and one
 * selector view model, resolves that view model and hands it the scope through OwningScope. The
 * file-side builder also registers the Side. The pairs, timeline and one-to-many builders add the
 * shared dependencies from SideViewModelDependencyRegistration. The single-compare builder
 * registers only the parent. Because every Build call starts its own scope, each selector built
 * with the shared registration gets its own SideViewModelDependencies, while the services inside
 * it are resolved through the container.
 */
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.Messaging;
using Lornetec.CompareTool.CompareSelector.MultiplePairsUi;
using Lornetec.CompareTool.CompareSelector.OneToManyUi;
using Lornetec.CompareTool.CompareSelector.SingleUi;
using Lornetec.CompareTool.CompareSelector.TimelineUi;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard;

using System;
using Autofac;
using Lornetec.CompareTool.DocumentPreparation;
using Lornetec.Ioc;

namespace Lornetec.CompareTool.CompareSelector
{
    /// <summary>
    /// Builds a per-side <see cref="FileSelectorControlViewModel"/> scope, with the host's
    /// <see cref="Side"/> resolvable.
    /// </summary>
    public class FileSelectorControlViewModelBuilder
    {
        private readonly IocContainer container;

        public FileSelectorControlViewModelBuilder(IocContainer container)
        {
            this.container = container;
        }

        /// <summary>
        /// Call once per side; each call makes a new scope and a new view model, so two calls with
        /// the same side give two separate instances.
        /// </summary>
        public FileSelectorControlViewModel Build(Side side, CompareSelectorViewModel parent)
        {
            var scope = this.container.StartChildScope(builder =>
            {
                // Registered as a factory that returns the captured value, so constructors in this
                // scope can take a Side parameter.
                builder.Register(_ => side).As<Side>();
                builder.RegisterInstance(parent).As<CompareSelectorViewModel>();
                // SingleInstance gives one view model per child scope, and ExternallyOwned keeps
                // the scope from disposing it when the scope itself is disposed.
                builder.RegisterType<FileSelectorControlViewModel>().SingleInstance().ExternallyOwned();
            });

            var selector = scope.Resolve<FileSelectorControlViewModel>();
            // This is set after Resolve, so the view model's constructor runs before OwningScope
            // is assigned.
            selector.OwningScope = scope;
            return selector;
        }
    }

    /// <summary>
    /// Same pattern as the file-side builder, but with no Side and with the shared side
    /// dependencies added.
    /// </summary>
    public class ComparisonPairsSelectorControlViewModelBuilder
    {
        private readonly IocContainer container;

        public ComparisonPairsSelectorControlViewModelBuilder(IocContainer container)
        {
            this.container = container;
        }

        public ComparisonPairsSelectorControlViewModel Build(CompareSelectorViewModel parent)
        {
            var scope = this.container.StartChildScope(builder =>
            {
                SideViewModelDependencyRegistration.Register(builder, parent);
                builder.RegisterType<ComparisonPairsSelectorControlViewModel>().SingleInstance().ExternallyOwned();
            });

            var selector = scope.Resolve<ComparisonPairsSelectorControlViewModel>();
            selector.OwningScope = scope;
            return selector;
        }
    }

    /// <summary>
    /// Timeline variant of the same scope-per-selector pattern, with the shared side dependencies.
    /// </summary>
    public class TimelineSelectorControlViewModelBuilder
    {
        private readonly IocContainer container;

        public TimelineSelectorControlViewModelBuilder(IocContainer container)
        {
            this.container = container;
        }

        public TimelineSelectorControlViewModel Build(CompareSelectorViewModel parent)
        {
            var scope = this.container.StartChildScope(builder =>
            {
                SideViewModelDependencyRegistration.Register(builder, parent);
                builder.RegisterType<TimelineSelectorControlViewModel>().SingleInstance().ExternallyOwned();
            });

            var selector = scope.Resolve<TimelineSelectorControlViewModel>();
            selector.OwningScope = scope;
            return selector;
        }
    }

    /// <summary>
    /// One-to-many variant of the same pattern, with the shared side dependencies.
    /// </summary>
    public class OneToManySelectorControlViewModelBuilder
    {
        private readonly IocContainer container;

        public OneToManySelectorControlViewModelBuilder(IocContainer container)
        {
            this.container = container;
        }

        public OneToManySelectorControlViewModel Build(CompareSelectorViewModel parent)
        {
            var scope = this.container.StartChildScope(builder =>
            {
                SideViewModelDependencyRegistration.Register(builder, parent);
                builder.RegisterType<OneToManySelectorControlViewModel>().SingleInstance().ExternallyOwned();
            });

            var selector = scope.Resolve<OneToManySelectorControlViewModel>();
            selector.OwningScope = scope;
            return selector;
        }
    }

    public class SingleCompareSelectorControlViewModelBuilder
    {
        private readonly IocContainer container;

        public SingleCompareSelectorControlViewModelBuilder(IocContainer container)
        {
            this.container = container;
        }

        /// <summary>
        /// Registers only the parent; SideViewModelDependencyRegistration is not used for this view
        /// model.
        /// </summary>
        public SingleCompareSelectorControlViewModel Build(CompareSelectorViewModel parent)
        {
            var scope = this.container.StartChildScope(builder =>
            {
                builder.RegisterInstance(parent).As<CompareSelectorViewModel>();
                builder.RegisterType<SingleCompareSelectorControlViewModel>().SingleInstance()
                    .ExternallyOwned();
            });

            var selector = scope.Resolve<SingleCompareSelectorControlViewModel>();
            selector.OwningScope = scope;
            return selector;
        }
    }

    /// <summary>
    /// Registers the dependencies shared by the selector controls that host the file-side pane:
    /// the outer <see cref="CompareSelectorViewModel"/>, accessors for its session id and OCR
    /// choice, and the <see cref="SideViewModelDependencies"/> built from them.
    /// </summary>
    internal static class SideViewModelDependencyRegistration
    {
        public static void Register(ContainerBuilder builder, CompareSelectorViewModel parent)
        {
            // The parent is the single source for the session id, OCR choice and output selection
            // read by the accessors below.
            builder.RegisterInstance(parent).As<CompareSelectorViewModel>();

            // The outer selector's session id, read at each use.
            builder.RegisterInstance(new Func<CompareSelectorSessionId>(() => parent.CompareSelectorSessionId));

            // The current OCR choice, read fresh at each use rather than captured once.
            builder.RegisterInstance(new Func<OcrUiOption>(() => parent.OcrSelected.Value));

            builder.Register(context =>
            {
                // Built once per lifetime scope, with services resolved from that scope. The three
                // accessors read the parent on every call, so later changes to the session id, OCR
                // choice or output selection are seen. The output accessor is passed in directly
                // rather than registered in the container.
                return new SideViewModelDependencies(
                    context.Resolve<IDocumentPreparationRunner>(),
                    context.Resolve<InputPasswordProvider>(),
                    context.Resolve<ICompareSelectorSessionMessenger>(),
                    context.Resolve<IGlobalMessenger>(),
                    context.Resolve<Func<CompareSelectorSessionId>>(),
                    context.Resolve<Func<OcrUiOption>>(),
                    () => parent.ComparisonOutputSelectorViewModel.OutputSelected
                        .ComparisonOutput,
                    context.Resolve<Func<LicensedFeatures>>(),
                    context.Resolve<Lornetec.Identity.MipInteractiveSignIn>());
            }).InstancePerLifetimeScope();
        }
    }
}
