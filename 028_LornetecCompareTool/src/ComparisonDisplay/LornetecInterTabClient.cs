/*
 * Supplies Dragablz with a new host when a tab is torn out. The MainWindow is resolved with
 * fromDragTearOut set to true and is given a freshly resolved MainWindowViewModel. Its
 * TabablzControl receives the tab, and a window left with no tabs is closed.
 */
using System.Windows;
using Autofac;
using Dragablz;
using Lornetec.Ioc;

namespace Lornetec.CompareTool.ComparisonDisplay;

public class LornetecInterTabClient : IInterTabClient
{
	public INewTabHost<Window> GetNewHost(IInterTabClient interTabClient, object partition, TabablzControl source)
	{
		Autofac.NamedParameter parameter = new NamedParameter("fromDragTearOut", true);
		var window = IocContainer.Instance.Resolve<MainWindow>(new[] { parameter });
		window.WindowState = WindowState.Normal;

		var viewModel = IocContainer.Instance.Resolve<MainWindowViewModel>();
		window.DataContext = viewModel;
		var tabControl = window.TabablzControl;
		return new NewTabHost<Window>(window, tabControl);

	}

	public TabEmptiedResponse TabEmptiedHandler(TabablzControl tabControl, Window window)
	{
		return TabEmptiedResponse.CloseWindowOrLayoutBranch;
	}
}
