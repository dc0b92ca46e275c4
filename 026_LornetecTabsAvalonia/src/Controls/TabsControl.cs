using Avalonia.Controls.Primitives;

namespace Lornetec.Tabs.Avalonia;

public partial class TabsControl : TemplatedControl
{
}
