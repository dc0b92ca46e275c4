/*
 * Registers the compare selector's windows, view models, progress trackers, export and save-dialog
 * services with the container, most of them once per lifetime, plus a per-scope factory that
 * resolves any type by its runtime Type.
 */
using System;
using Autofac;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonDisplay.SaveFileFromViewerDialog;
using Lornetec.CompareTool.CompareSelector.DirectExportDialog;
using Lornetec.CompareTool.CompareSelector.RecentDocuments;
using Lornetec.CompareTool.CompareSelector.TextOnlyPreview;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;
using Lornetec.CompareTool.CustomControls.DisplayStep;
using Lornetec.CompareTool.Exporters.Composition;
using Lornetec.CompareTool.Exporters.Preparation;
using Lornetec.Ioc;

namespace Lornetec.CompareTool.CompareSelector;

public class WizardIocModule : BaseIocModule
{
    public override void Register(IocContainer container)
    {
        // Per-lifetime registrations are shared by everything resolved in the same lifetime scope,
        // so the wizard, selector and their view models see one another's instances.
        container.RegisterPerLifetime<CompareWizard>();
        container.RegisterPerLifetime<CompareWizardViewModel>();
        container.RegisterPerLifetime<CompareSelector>();
        container.RegisterPerLifetime<CompareSelectorWindow>();
        container.RegisterPerLifetime<CompareSelectorViewModel>();
        container.RegisterPerLifetime<RecentFilesPaneViewModel>();
        // A single messenger instance is registered for the compare selector session.
        container.Builder.RegisterInstance(new CompareSelectorSessionMessenger()).As<ICompareSelectorSessionMessenger>();
        // Registered with RegisterType, not a per-lifetime call, unlike its neighbours.
        container.RegisterType<TextOnlyPreviewViewModel>();
        container.RegisterPerLifetime<Lornetec.CompareTool.ComparisonProgress.ComparisonProgress>();
        container.RegisterPerLifetime<SingleComparisonProgressViewModel>();
        container.RegisterPerLifetime<ComparisonProgressWizardStepViewModel>();
        // Transient, NOT per-lifetime: every comparison opens a new tab, and each tab gets its own progress tracker.
        container.RegisterTransient<MultipleComparisonProgress>();
        container.RegisterPerLifetime<MultipleComparisonProgressViewModel>();
        container.RegisterPerLifetime<DisplayStepListViewModel>();
        container.RegisterPerLifetime<TaskProgressService>();
        container.RegisterPerLifetime<SlotBrowseService>();
        container.RegisterPerLifetime<FileSelectorControlViewModelBuilder>();
        container.RegisterPerLifetime<ComparisonPairsSelectorControlViewModelBuilder>();
        container.RegisterPerLifetime<TimelineSelectorControlViewModelBuilder>();
        container.RegisterPerLifetime<OneToManySelectorControlViewModelBuilder>();
        container.RegisterPerLifetime<SingleCompareSelectorControlViewModelBuilder>();
        container.RegisterPerLifetime<DirectExportStep>();
        container.RegisterPerLifetime<DirectExportStepViewModel>();
        container.RegisterPerLifetime<ExportAdditionalPagesComposer>();
        // ExportTargetsPreparer is registered both behind IExportTargetsPreparer and as its own
        // concrete type, so either can be requested.
        container.RegisterPerLifetime<IExportTargetsPreparer, ExportTargetsPreparer>();
        container.RegisterPerLifetime<ExportTargetsPreparer>();
        container.RegisterPerLifetime<ComparisonCompletedHandler>();
        // Both save-dialog types are singletons, so one instance serves every lifetime scope.
        container.RegisterSingleton<SaveFileFromViewerDialogService>();
        container.RegisterSingleton<SaveFileFromViewerViewModel>();
        container.RegisterType<AdditionalSaveOptionBuilder>();
        // A TabId comes from its parameterless constructor, once per lifetime, so all types in a
        // scope that take a TabId share it.
        container.RegisterPerLifetime(() => new TabId());

        // Functional factory that resolves a type from the current lifetime scope.
        container.Builder
            .Register<Func<Type, object>>(ctx =>
            {
                // The scope is resolved here, while the context is valid, and captured, so later
                // calls resolve from this scope rather than the root container.
                var scope = ctx.Resolve<ILifetimeScope>();
                // An unregistered type makes Resolve throw instead of returning null.
                return type => scope.Resolve(type);
            })
            .InstancePerLifetimeScope();
    }
}
