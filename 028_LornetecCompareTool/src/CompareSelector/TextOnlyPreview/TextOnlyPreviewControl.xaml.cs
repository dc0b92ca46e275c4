/*
 * Shows a FlowDocument in PreviewBox through a PreviewDocument dependency property. Its change
 * callback runs the assignment on the control's dispatcher thread, replaces a null value with an
 * empty document, and shows a short failure message if the assignment throws.
 */
namespace Lornetec.CompareTool.CompareSelector.TextOnlyPreview;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

public partial class TextOnlyPreviewControl : UserControl
{
    public static readonly DependencyProperty PreviewDocumentProperty =
        DependencyProperty.Register(
            nameof(PreviewDocument),
            typeof(FlowDocument),
            typeof(TextOnlyPreviewControl),
            new PropertyMetadata(propertyChangedCallback: OnPreviewDocumentChanged));

    public TextOnlyPreviewControl()
    {
        InitializeComponent();
    }

    public FlowDocument? PreviewDocument
    {
        get => (FlowDocument?)GetValue(PreviewDocumentProperty);
        set => SetValue(PreviewDocumentProperty, value);
    }

    private static void OnPreviewDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (TextOnlyPreviewControl)d;

        // A change raised off the UI thread is marshalled synchronously with Invoke, so the setter
        // returns only after PreviewBox is updated.
        if (!control.Dispatcher.CheckAccess())
        {
            control.Dispatcher.Invoke(Action);
        }
        else
        {
            Action();
        }

        return;

        void Action()
        {
            try
            {
                // A null or non-FlowDocument value clears the preview to an empty document rather
                // than leaving the old one.
                control.PreviewBox.Document = e.NewValue as FlowDocument ?? new FlowDocument();
            }
            catch(Exception)
            {
                control.PreviewBox.Document = new FlowDocument(
                    new Paragraph(new Run("Preview failed to render.")));
            }
        }
    }
}
