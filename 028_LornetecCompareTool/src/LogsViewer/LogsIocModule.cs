/*
 * Registers the logs view, its view model and a tab identifier with the container, each kept once
 * per lifetime.
 */
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.Ioc;

namespace Lornetec.CompareTool.LogsViewer
{
    public class LogsIocModule : BaseIocModule
    {
        public override void Register(IocContainer container)
        {
            container.RegisterPerLifetime<LogsView>();
            container.RegisterPerLifetime<LogsViewModel>();
            container.RegisterPerLifetime<TabId>(() => new TabId());
        }
    }
}
