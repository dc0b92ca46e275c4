/*
 * Registers the comparison-completed handler type and a default CompareDescriptor in the IoC
 * container.
 */
using Autofac;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Ioc;

namespace Lornetec.CompareTool.Ioc;

public class BackgroundJobViewerModule : BaseIocModule
{
    public override void Register(IocContainer container)
    {
        container.RegisterType<ComparisonCompletedHandler>();

        // Default CompareDescriptor.
        var cd = new CompareDescriptor(CompareRunner.ComparisonOutput.Lornetec, Dms.ExporterId.None);
        // RegisterInstance with SingleInstance hands every resolver this same descriptor object.
        container.Builder
            .RegisterInstance(cd)
            .AsSelf()
            .SingleInstance();
    }
}
