// Stand-in for the Dragablz tear-out contracts (the Dragablz package is not served): the client that makes a
// new host window for a torn-out tab, the host it returns, and what to do when a control runs out of tabs.
using System;
using System.Windows;

namespace Dragablz;

public interface IInterTabClient
{
    INewTabHost<Window> GetNewHost(IInterTabClient interTabClient, object partition, TabablzControl source);

    TabEmptiedResponse TabEmptiedHandler(TabablzControl tabControl, Window window);
}

public interface INewTabHost<out TElement> where TElement : UIElement
{
    TElement Container { get; }

    TabablzControl TabablzControl { get; }
}

public class NewTabHost<TElement> : INewTabHost<TElement> where TElement : UIElement
{
    public NewTabHost(TElement container, TabablzControl tabablzControl)
    {
        Container = container ?? throw new ArgumentNullException(nameof(container));
        TabablzControl = tabablzControl ?? throw new ArgumentNullException(nameof(tabablzControl));
    }

    public TElement Container { get; }

    public TabablzControl TabablzControl { get; }
}

public enum TabEmptiedResponse
{
    CloseWindowOrLayoutBranch,
    DoNothing
}
