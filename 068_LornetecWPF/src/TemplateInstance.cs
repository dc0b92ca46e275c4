using System.Windows.Controls;
using System.Windows.Data;

namespace Lornetec.WPF;

/// <summary>
///     Can be used to create a new instance of the content template used by this content control.
/// </summary>
[System.Windows.Markup.ContentProperty(nameof(ContentTemplate))]
public class TemplateInstance : ContentControl
{
    /// <summary>
    /// Content is the template's own instance.
    /// </summary>
    public TemplateInstance()
    {
        // bind to self, which will cause the control to get its default content from the content template,
        // which will in turn create a new instance of whatever's in that template.
        // ReSharper disable once VirtualMemberCallInConstructor
        SetBinding(ContentProperty, new Binding() { Mode = BindingMode.OneTime });
    }
}
