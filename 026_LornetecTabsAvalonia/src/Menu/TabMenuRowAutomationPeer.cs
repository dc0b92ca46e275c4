using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;

namespace Lornetec.Tabs.Avalonia.Menu;

/// <summary>
/// A menu row as a list item an automation client can invoke (activate the row) or select (aim
/// it, which highlights the row and shows its preview), while keyboard focus stays in the filter box.
/// </summary>
internal sealed class TabMenuRowAutomationPeer : ControlAutomationPeer, IInvokeProvider, ISelectionItemProvider
{
    public TabMenuRowAutomationPeer(TabMenuRowControl owner)
        : base(owner)
    {
    }

    private TabMenuRowControl Row => (TabMenuRowControl)Owner;

    public bool IsSelected => Row.IsHighlighted;

    public ISelectionProvider? SelectionContainer => null;

    public void Invoke() => Row.Invoke();

    public void Select() => Row.RequestSelect();

    public void AddToSelection() => Row.RequestSelect();

    public void RemoveFromSelection()
    {
    }

    protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.ListItem;

    protected override bool IsContentElementCore() => true;

    protected override bool IsControlElementCore() => true;
}
