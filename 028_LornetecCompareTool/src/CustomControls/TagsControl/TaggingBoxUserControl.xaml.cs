using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Lornetec.CompareTool.CustomControls.TagsControl;

/// <summary>
/// Interaction logic for TaggingBoxUserControl.xaml
/// </summary>
public partial class TaggingBoxUserControl : UserControl
{
    /// <summary>
    /// This is a DependencyProperty that is used to bind a value from our ViewModel to our XAML UI View.
    /// </summary>
    public static readonly DependencyProperty SelectedTagProperty = DependencyProperty.Register(
        nameof(SelectedTag), typeof(string), typeof(TaggingBoxUserControl),
        new FrameworkPropertyMetadata(null,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
    );

    /// <summary>
    /// This property is used in our ViewModel to indirectly manipulate the value that our user text entered into our
    /// RichTaggingBox. This property acts as an intermediate between our RichTaggingBox and our ViewModel.
    /// </summary>
    public string SelectedTag
    {
        get => (string)GetValue(SelectedTagProperty);
        set => SetValue(SelectedTagProperty, value);
    }

    public TaggingBoxUserControl()
    {
        InitializeComponent();
        // Placeholder visibility depends on both text and focus, so focus changes and edits each
        // re-evaluate it.
        RichTaggingBox.GotFocus += OnGotFocus;
        RichTaggingBox.LostFocus += OnLostFocus;
        RichTaggingBox.TextChanged += OnTextChanged;
        ShowPresetsButton.Click += OnShowPresetsButtonClick;
    }

    private void OnShowPresetsButtonClick(object sender, RoutedEventArgs args)
    {
        ShowPresetsMenu();
    }

    /// <summary>
    /// A new menu is built on every click, so the item list always reflects the current contents of
    /// RichTaggingBoxTagHelper.Presets.
    /// </summary>
    private void ShowPresetsMenu()
    {
        var menu = new ContextMenu();
        foreach (var preset in RichTaggingBoxTagHelper.Presets)
        {
            var item = new MenuItem { Header = preset };
            // The loop variable is captured per iteration, so each item applies its own preset,
            // not the last one.
            item.Click += (s, e) => ApplyPreset(preset);
            menu.Items.Add(item);
        }

        menu.IsOpen = true;
    }

    private void ApplyPreset(string presetTag)
    {
        // Existing blocks are cleared first so the preset replaces the current text instead of
        // being appended to it.
        RichTaggingBox.Document.Blocks.Clear();
            
        RichTaggingBox.ApplyPreset(presetTag);

        // The placeholder is refreshed explicitly after the document changes programmatically.
        UpdatePlaceholderVisibility();
    }

    private void UpdatePlaceholderVisibility()
    {
        // isTextEmpty: no non-whitespace Run anywhere in any Paragraph
        var isTextEmpty = !RichTaggingBox.Document.Blocks
            .OfType<Paragraph>()
            .SelectMany(p => p.Inlines)
            .OfType<Run>()
            .Any(r => !string.IsNullOrWhiteSpace(r.Text));

        // The hint shows only when the box is empty and unfocused; whitespace-only text counts as
        // empty.
        PlaceholderLabel.Visibility = (isTextEmpty && !RichTaggingBox.IsFocused)
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    private void OnGotFocus(object sender, RoutedEventArgs e)
    {
        UpdatePlaceholderVisibility();
    }

    private void OnLostFocus(object sender, RoutedEventArgs e)
    {
        UpdatePlaceholderVisibility();
    }

    private void OnTextChanged(object sender, TextChangedEventArgs e)
    {
        UpdatePlaceholderVisibility();
    }
}
