/*
 * A WPF rich text editor in which typing "[" opens a popup of tag names, filtered by the text
 * typed after the bracket; choosing one replaces that bracketed text with a rounded chip holding
 * the name. The preview-input and key-down handlers keep the popup's list, visibility and position
 * in step with the caret, and InsertAndStyleTag splits the caret's run to place the chip.
 * PluginFormatter writes the document into FormattedText, plain text as is and each chip as
 * "{{name}}". It is called directly after a chip is inserted and deferred to the dispatcher after
 * typing, deletion and focus loss. Setting FormattedText from outside turns "{{name}}" back into
 * "[name]" and rebuilds the document through ApplyPreset. The _isUpdating flag keeps the control's
 * own write-back from starting that rebuild.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Lornetec.CompareTool.CustomControls.TagsControl;

public class RichTaggingBox : RichTextBox
{
    #region Fields

    /// <summary>
    /// Created in InitializeComponent with the list box as its only child; UpdateSuggestionPopup
    /// refills the list box and opens or closes the popup on each relevant keystroke.
    /// </summary>
    private Popup _suggestion;
    private ListBox _listBox;

    /// <summary>
    /// Display names of every tag enum value, in enum value order; this is the fixed source the
    /// popup filters, so the constructor throws if ToUserFriendlyString has no mapping for a value.
    /// </summary>
    private readonly System.Collections.Generic.List<string> _allTags;

    // flag to prevent re-entrancy
    private bool _isUpdating;

    #endregion

    /// <summary>
    /// Holds the document in "{{name}}" form, defaulting to empty; a value set from a binding is
    /// parsed back into chips, while values written by PluginFormatter are ignored by the change
    /// callback.
    /// </summary>
    public static readonly DependencyProperty FormattedTextProperty = DependencyProperty.Register(
        nameof(FormattedText),
        typeof(string),
        typeof(RichTaggingBox),
        new PropertyMetadata(string.Empty, OnFormattedTextChanged));

    // used to expose document content as a bindable string
    public string FormattedText
    {
        get { return (string)GetValue(FormattedTextProperty); }
        set { SetValue(FormattedTextProperty, value); }
    }

    private static void OnFormattedTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // _isUpdating is true only while PluginFormatter writes FormattedText, so the control's
        // own write-back does not clear and rebuild the document it was just read from.
        if (d is not RichTaggingBox richEditor || richEditor._isUpdating)
        {
            return;
        }

        if (e.NewValue is not string str || e.OldValue == e.NewValue)
        {
            return;
        }

        richEditor.ApplyTextFromFormattedString(str);
    }

    /// <summary>
    /// The stored form uses double braces but ApplyPreset parses square brackets, so for example
    /// "{{date}} x" becomes "[date] x" before parsing.
    /// </summary>
    private void ApplyTextFromFormattedString(string str)
    {
        ApplyPreset(str
            .Replace("{{", "[")
            .Replace("}}", "]"));
    }

    public RichTaggingBox()
    {
        _allTags = Enum.GetValues<RichTaggingBoxTag>()
            .Cast<RichTaggingBoxTag>()
            .Select(x => x.ToUserFriendlyString())
            .ToList();

        // Must run before AttachEventHandlers, which subscribes to events on the list box created
        // here.
        InitializeComponent();
        AttachEventHandlers();
    }


    /// <summary>
    /// Replaces the whole document with one paragraph and turns every bracketed span into a chip,
    /// whether or not it names a known tag. For example, "[date] - [output type]" gives a chip
    /// "date", a Run " - " and a chip "output type".
    /// </summary>
    public void ApplyPreset(string preset)
    {
        Document.Blocks.Clear();

        var paragraph = new Paragraph();
        Document.Blocks.Add(paragraph);

        // Regex to find placeholders inside square brackets
        string pattern = @"\[(.+?)\]";

        // Match all occurrences of placeholders
        var matches = Regex.Matches(preset, pattern);

        // Start of the part of the preset not yet copied into the paragraph.
        int currentIndex = 0;

        foreach (Match match in matches)
        {
            // Add text before the placeholder if present
            if (match.Index != currentIndex)
            {
                string textBeforeTag = preset.Substring(currentIndex, match.Index - currentIndex);
                paragraph.Inlines.Add(new Run(textBeforeTag));
            }

            // Insert the styled tag
            string tagName = match.Groups[1].Value;
            // Inserting at the paragraph end places the chip after the text just added; each call
            // also moves the caret and rewrites FormattedText.
            InsertAndStyleTag(tagName, paragraph.ContentEnd);

            currentIndex = match.Index + match.Length; // Move past the placeholder
        }

        // Add any remaining text after the last placeholder
        if (currentIndex < preset.Length)
        {
            string remainingText = preset.Substring(currentIndex);
            paragraph.Inlines.Add(new Run(remainingText));
        }

        // Needed because the last InsertAndStyleTag call ran before any trailing text was added,
        // so FormattedText would otherwise lack it.
        PluginFormatter();
    }

    private void InitializeComponent()
    {
        _suggestion = new Popup();
        _listBox = new ListBox();

        _suggestion.Child = _listBox;
    }
    
    private void AttachEventHandlers()
    {
        // Attach ListBox events
        _listBox.PreviewKeyDown += ListPreviewKeyDown;
        _listBox.MouseUp += List_MouseUp;
        // Attach RichTaggingBox events
        LostFocus += RichTaggingBox_LostFocus;
    }
    
    private void RichTaggingBox_LostFocus(object sender, RoutedEventArgs e)
    {
        // Deferred at Background priority so the write-back runs after pending input and layout
        // work has been processed.
        Dispatcher.BeginInvoke(PluginFormatter, DispatcherPriority.Background);
    }
    
    private void List_MouseUp(object sender, MouseButtonEventArgs e)
    {
        // A click that leaves no item selected does nothing and keeps the popup open.
        var selectedTag = _listBox.SelectedItem?.ToString();
        
        if (selectedTag != null)
        {
            InsertAndStyleTag(selectedTag);
            _suggestion.IsOpen = false;
            e.Handled = true;
        }
    }

    /// <summary>
    /// Handles Enter while keyboard focus is inside the list box itself; the editor's own key
    /// handler covers Enter while focus stays in the text.
    /// </summary>
    private void ListPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            var selectedTag = _listBox.SelectedItem?.ToString();
            
            if (selectedTag != null)
            {
                InsertAndStyleTag(selectedTag);
                _suggestion.IsOpen = false;
                e.Handled = true;
            }
        }
    }

    protected override void OnTextInput(TextCompositionEventArgs e)
    {
        // The base class runs first, so the suggestion logic sees the event after it has been
        // passed to the editor.
        base.OnTextInput(e);

        HandleTextInput(e.Text);

        Dispatcher.BeginInvoke(PluginFormatter, DispatcherPriority.Background);
    }

    protected override void OnPreviewTextInput(TextCompositionEventArgs e)
    {
        // Preview input arrives before the typed character is in the document, which is why
        // HandlePreviewTextInput appends the input to the extracted text.
        base.OnPreviewTextInput(e);
        HandlePreviewTextInput(e.Text);
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        base.OnPreviewKeyDown(e);

        // While the popup is open, navigation keys drive the list and are marked handled, so the
        // caret does not move.
        if (_suggestion.IsOpen)
        {
            switch (e.Key)
            {
                case Key.Down:
                    // With nothing selected the index is -1, so the first Down press selects item
                    // 0.
                    if (_listBox.SelectedIndex < _listBox.Items.Count - 1)
                    {
                        _listBox.SelectedIndex++; // Move the selection down
                        _listBox.ScrollIntoView(_listBox.SelectedItem); // Make sure the selected item is visible
                    }
                    e.Handled = true;
                    break;

                case Key.Up:
                    if (_listBox.SelectedIndex > 0)
                    {
                        _listBox.SelectedIndex--; // Move the selection up
                        _listBox.ScrollIntoView(_listBox.SelectedItem); // Ensure the selected item is visible
                    }
                    e.Handled = true;
                    break;
                
                case Key.Enter:
                    // If nothing is selected, Enter is left unhandled and the editor inserts a
                    // line break as usual.
                    var selectedTag = _listBox.SelectedItem?.ToString();

                    if (selectedTag != null)
                    {
                        InsertAndStyleTag(selectedTag);
                        _suggestion.IsOpen = false;
                        e.Handled = true;
                    }
                    break;
                
                case Key.Escape:
                    _suggestion.IsOpen = false;
                    e.Handled = true;
                    break;

                // Back and Delete are never marked handled here, so the deletion itself still
                // happens; only the popup's visibility is decided.
                case Key.Back:
                case Key.Delete:
                    // Keep the popup open while there is still text after the opening bracket
                    if (!string.IsNullOrEmpty(ExtractTextFromSquareBrackets()))
                    {
                        break;
                    }
                    else
                    {
                        _suggestion.IsOpen = false;
                    }
                    break;
            }
        }
        else
        {
            // With the popup closed, keys pass through HandleToBackspaceKeyDown, which leaves Back
            // and Delete unhandled.
            HandleToBackspaceKeyDown(e);
        }
        
        // After a deletion the formatted text needs to be refreshed
        if (e.Key == Key.Back || e.Key == Key.Delete)
            Dispatcher.BeginInvoke(PluginFormatter, DispatcherPriority.Background);
    }

    private void HandleTextInput(string input)
    {
        bool isSquareBracket = input == "[";
        var textInRun = CaretPosition.GetTextInRun(LogicalDirection.Backward);
        
        // A bracket shows the full tag list; UpdateSuggestionPopup closes the popup again if the
        // list is empty.
        if (isSquareBracket)
        {
            ShowPopup();
            UpdateSuggestionPopup();
        }
        else if (textInRun.StartsWith('['))
        {
            var encapsulatedText = ExtractTextFromSquareBrackets();
            UpdateSuggestionPopup(encapsulatedText + input);
        }
        else if (input == " " || input == "\t" || input == "\r" || input == "\n")
        {
            _suggestion.IsOpen = false;
        }
    }

    /// <summary>
    /// Returns the text between the nearest "[" before the caret and the caret, without the
    /// bracket, or "" when no bracket is found before the start of the document.
    /// </summary>
    private string ExtractTextFromSquareBrackets()
    {
        var position = CaretPosition;

        TextPointer? startBracketPosition = null;

        while (position.GetPointerContext(LogicalDirection.Backward) != TextPointerContext.None)
        {
            string textBeforeCursor = position.GetTextInRun(LogicalDirection.Backward);
            int lastBracketIndex = textBeforeCursor.LastIndexOf('[');

            if (lastBracketIndex != -1)
            {
                // Found a potential '[' character
                startBracketPosition = position.GetPositionAtOffset(lastBracketIndex - textBeforeCursor.Length + 1);
                break;
            }

            // Move backward to check the next run
            position = position.GetPositionAtOffset(-1, LogicalDirection.Backward);
        }

        // Extract the text inside the square brackets
        if (startBracketPosition != null)
        {
            var extractedText = new TextRange(startBracketPosition, CaretPosition).Text;
            return extractedText.Substring(0, extractedText.Length);
        }

        return "";
    }

    private void UpdateSuggestionPopup(string filter = "") // Default to empty string for all tags
    {
        // Rebuilds the list from _allTags on every call; an empty filter lists all tags.
        _listBox.Items.Clear();

        // Case-insensitive prefix match, so "DATE" keeps "date" and "date and time" but not
        // "time".
        var filteredTags = _allTags
            .Where(tag => tag.StartsWith(filter, StringComparison.OrdinalIgnoreCase))
            .ToList();

        foreach (var tag in filteredTags)
        {
            _listBox.Items.Add(tag);
        }

        // The popup opens only when something matches, and no item is preselected, so Enter does
        // nothing until an item is chosen with the arrow keys or the mouse.
        _suggestion.IsOpen = _listBox.HasItems;

        if (_suggestion.IsOpen)
        {
            UpdatePopupLocation();
        }
    }

    private void HandlePreviewTextInput(string input)
    {
        // The typed character is not yet in the document. For "[da" followed by "t", the filter is
        // "da" + "t" = "dat", which matches "date" and "date and time".
        var textInRun = CaretPosition.GetTextInRun(LogicalDirection.Backward);
        bool isSquareBracket = input == "[";


        if (isSquareBracket)
        {
            ShowPopup();
            UpdateSuggestionPopup();
        }
        else if (textInRun.StartsWith('['))
        {
            var encapsulatedText = ExtractTextFromSquareBrackets();
            UpdateSuggestionPopup(encapsulatedText + input);
            UpdatePopupLocation();
        }
        else if (textInRun.Contains('['))
        {
            // The run has a bracket after its start, as in "ab[da"; whitespace input leaves the
            // current list as it is instead of refiltering.
            bool inputIsWhiteSpace = input.Any(c => char.IsWhiteSpace(c));

            if (!inputIsWhiteSpace)
            {
                // Text between brackets must be part of a supported tag
                var encapsulatedText = ExtractTextFromSquareBrackets() + input;
                UpdateSuggestionPopup(encapsulatedText);
            }
        }
    }

    private void HandleToBackspaceKeyDown(KeyEventArgs e)
    {
        if (AllowListToCloseVisualElements() && e.Key != Key.Back && e.Key != Key.Delete)
        {
            e.Handled = true;
        }

        // On backspace, narrow the suggestions to the shortened text after the bracket
        if (e.Key == Key.Back && _suggestion.IsOpen && Selection.IsEmpty)
        {
            // Key down comes before the deletion, so the filter is built from the text as it will
            // be once its last character is gone.
            var simpleString = ExtractTextFromSquareBrackets();

            if (simpleString.EndsWith('[') || string.IsNullOrEmpty(simpleString))
            {
                _suggestion.IsOpen = false;
            }
            else
            {
                // For "dat", the filter becomes "da".
                simpleString = simpleString.Remove(simpleString.Length - 1);
                UpdateSuggestionPopup(simpleString);
            }
        }
    }

    private static bool AllowListToCloseVisualElements()
    {
        return false;
    }

    /// <summary>
    /// Opens the popup and positions it at the caret before the list is filled;
    /// UpdateSuggestionPopup then decides whether it stays open.
    /// </summary>
    private void ShowPopup()
    {
        _suggestion.IsOpen = true;
        UpdatePopupLocation();
    }

    /// <summary>
    /// Replaces the partial "[text" before the position with a chip and leaves the caret just after
    /// the chip. It expects the position to lie inside a Paragraph; otherwise the forced Paragraph
    /// access fails.
    /// </summary>
    public void InsertAndStyleTag(string tagName, TextPointer? insertionPoint = null)
    {
        InlineUIContainer styledTag = new InlineUIContainer(CreateStyledTag(CreateTextBlock(tagName)))
        {
            BaselineAlignment = BaselineAlignment.Center
        };
        
        // A null insertion point means the current caret, as used by the popup handlers.
        TextPointer caretPosition = insertionPoint ?? CaretPosition;

        // Get the current paragraph
        Paragraph paragraph = caretPosition.Paragraph!;

        // Find the run containing the caret
        Run? currentRun = paragraph.Inlines
            .OfType<Run>()
            .FirstOrDefault(run => run.ContentStart.CompareTo(caretPosition) <= 0 &&
                                   run.ContentEnd.CompareTo(caretPosition) >= 0);

        // Both run ends count as inside, so at a boundary the earlier run is chosen. When no Run
        // spans the position, the chip is appended at the paragraph end rather than at the
        // position.
        if (currentRun != null)
        {
            // Split current run at the caret position
            int offsetInText = currentRun.ContentStart.GetOffsetToPosition(caretPosition);
            // Inside a plain Run each symbol is one character, so the symbol offset doubles as a
            // string index.
            string textBeforeCaret = currentRun.Text.Substring(0, offsetInText);
            string textAfterCaret = currentRun.Text.Substring(offsetInText);

            // Everything from the last "[" in the run before the caret is dropped; for "Report
            // [orig" with the caret at its end, the run keeps "Report " and the chip follows it.
            var modified = ModifyTextBeforeSquareBracket(textBeforeCaret, offsetInText);
            textBeforeCaret = modified.Item1;
            offsetInText = modified.Item2;

            // Update current run to hold text before the caret
            currentRun.Text = textBeforeCaret;

            // Add new Run for text after the caret
            if (!string.IsNullOrEmpty(textAfterCaret))
            {
                var suffixRun = new Run(textAfterCaret);
                // Placed right after the run; the chip inserted next goes between the two, so
                // any inlines that already followed the run stay after this suffix.
                paragraph.Inlines.InsertAfter(currentRun, suffixRun);
            }

            // Insert styled tag after the current run
            paragraph.Inlines.InsertAfter(currentRun, styledTag);
        }
        else
        {
            // If there's no current run, just add the styled tag
            paragraph.Inlines.Add(styledTag);
        }

        // Move caret to the end of the styled tag
        CaretPosition = styledTag.ElementEnd;
        
        // Keeps FormattedText in step immediately, because this path is not followed by a deferred
        // write-back.
        PluginFormatter();
    }

    /// <summary>
    /// Cuts the text at its last "[" and returns the shortened text with the bracket index as the
    /// new offset; text without a bracket is returned unchanged.
    /// </summary>
    private static Tuple<string, int> ModifyTextBeforeSquareBracket(string textBeforeCaret, int offsetInText)
    {
        int squareBracketIndex = textBeforeCaret.LastIndexOf('[');

        if (squareBracketIndex >= 0 && squareBracketIndex < offsetInText)
        {
            // Keep only the text before the square bracket, as the tag is between [ ]
            textBeforeCaret = textBeforeCaret.Substring(0, squareBracketIndex);
            offsetInText = squareBracketIndex;
        }

        return new Tuple<string, int>(textBeforeCaret, offsetInText);
    }

    /// <summary>
    /// The chip must stay a Border whose Child is a TextBlock, because PluginFormatter recognises
    /// chips only by that exact shape.
    /// </summary>
    private static Border CreateStyledTag(TextBlock CreateTextBlock)
    {
        Border border = new Border
        {
            Child = CreateTextBlock
        };

        border.Background =
            new SolidColorBrush(Color.FromRgb(79, 145, 212)); // #4F91D4 background
        border.CornerRadius = new CornerRadius(6); // Round corners
        border.BorderThickness = new Thickness(1); // Border thickness
        border.BorderBrush =
            new SolidColorBrush(Color.FromRgb(30, 87, 152));
        border.Padding = new Thickness(0);
        // The right margin spaces the chip from whatever follows it.
        border.Margin = new Thickness(0, 0, 5, 0);
        border.VerticalAlignment = VerticalAlignment.Center;
        border.HorizontalAlignment = HorizontalAlignment.Center;
        
        return border;
    }

    /// <summary>
    /// Text holds the bare tag name, without brackets, which PluginFormatter reads back and wraps
    /// in "{{ }}".
    /// </summary>
    private static TextBlock CreateTextBlock(string tagName)
    {
        TextBlock tagContent = new TextBlock
        {
            Text = tagName, // Tag name inside the square brackets
            Padding = new Thickness(2, 0, 2, 0), // Padding to create space around the tag name
            Foreground = Brushes.White, // Tag text color
            VerticalAlignment = VerticalAlignment.Center, // Center vertically
            HorizontalAlignment = HorizontalAlignment.Center, // Center horizontally
            FontSize = 14
        };
        
        return tagContent;
    }

    /// <summary>
    /// Flattens the document into FormattedText: Runs are copied as they are and chips become
    /// "{{name}}". For example, Run "v", chip "date" and Run " x" give "v{{date}} x".
    /// </summary>
    private void PluginFormatter()
    {
        _isUpdating = true;

        var richTagBoxString = new StringBuilder();

        foreach (var block in Document.Blocks)
        {
            // Non-paragraph blocks are skipped, and paragraphs are joined with no separator
            // between them.
            if (block is not Paragraph paragraph)
                continue;

            foreach (var inline in paragraph.Inlines)
            {
                switch (inline)
                {
                    case Run run:
                        richTagBoxString.Append(run.Text);
                        break;
                    // Any other inline kind, such as a line break or a span, adds nothing to the
                    // result.
                    case InlineUIContainer container when container.Child is Border
                    {
                        Child: TextBlock
                        {
                            Text: var textblockChild
                        }
                    }:
                        richTagBoxString.Append("{{" + textblockChild + "}}");
                        break;
                }
            }
        }

        // Written while _isUpdating is true, so OnFormattedTextChanged returns without rebuilding
        // the document.
        FormattedText = richTagBoxString.ToString();

        _isUpdating = false;
    }


    private int TextPointerIndexOffset()
    {
        var position = CaretPosition;
        int offset = 0;

        while (position != null && position.GetPointerContext(LogicalDirection.Backward) != TextPointerContext.None)
        {
            string textBeforeCursor = position.GetTextInRun(LogicalDirection.Backward);
            int lastBracketIndex = textBeforeCursor.LastIndexOf('[');

            if (lastBracketIndex != -1)
            {
                int offsetToMoveRight = (textBeforeCursor.Length - lastBracketIndex);
                return (offset + offsetToMoveRight);
            }

            offset += textBeforeCursor.Length;

            // Move backward to check the next run
            position = position.GetPositionAtOffset(-textBeforeCursor.Length, LogicalDirection.Backward);
        }

        return -1;
    }

    /// <summary>
    /// Places the popup just below the caret's character box, using absolute screen coordinates.
    /// </summary>
    private void UpdatePopupLocation()
    {
        if (CaretPosition != null)
        {
            var rect = CaretPosition.GetCharacterRect(LogicalDirection.Forward);
            // PointToScreen returns physical pixels and throws if the control is not connected to
            // a presentation source.
            Point screenPoint = PointToScreen(new Point(rect.BottomLeft.X, rect.BottomLeft.Y));

            var dpi = VisualTreeHelper.GetDpi(this);
            double scaleX = dpi.DpiScaleX;
            double scaleY = dpi.DpiScaleY;

            // Absolute offsets are in device-independent units; at 150% scaling, the screen point
            // (300, 450) becomes (200, 300).
            double adjustedX = screenPoint.X / scaleX;
            double adjustedY = screenPoint.Y / scaleY;

            _suggestion.Placement = PlacementMode.Absolute;
            _suggestion.HorizontalOffset = adjustedX;
            _suggestion.VerticalOffset = adjustedY;
        }
    }
}
