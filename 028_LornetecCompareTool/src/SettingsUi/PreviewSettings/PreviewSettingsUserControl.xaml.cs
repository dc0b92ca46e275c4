/*
 * Code-behind whose constructor only builds the control's XAML-defined layout.
 */
namespace Lornetec.CompareTool.SettingsUi.PreviewSettings;

public partial class PreviewSettingsUserControl
{
    public PreviewSettingsUserControl()
    {
        InitializeComponent();
    }
}
