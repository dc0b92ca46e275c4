/*
 * Keeps a text box in a mask of five groups of five characters. Each text change strips dashes,
 * underscores and spaces, pads to 25 characters with underscores, puts the dashes back and
 * upper-cases the text. Preview input blocks keys that are not letters or digits, and any key once
 * 25 characters are typed.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lornetec.CompareTool.Activation;

// Formats a 25-character license string into XXXXX-XXXXX-XXXXX-XXXXX-XXXXX format.
public class MaskedTextBox : TextBox
{
    private string RemoveSeparatorChars()
    {
        return Text.Replace("-", string.Empty).Replace("_", string.Empty).Replace(" ", string.Empty);
    }

    public bool IsMaskFull => Regex.IsMatch(RemoveSeparatorChars(), "[A-Z0-9]") && RemoveSeparatorChars().Length == 25;

    public MaskedTextBox()
    {
        Text = AddSeparatorChars();
        CaretIndex = 0;
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
        base.OnTextChanged(e);
        Text = AddSeparatorChars();
        e.Handled = true;
    }

    protected override void OnGotFocus(RoutedEventArgs e)
    {
        base.OnGotFocus(e);
        SetCaretIndex();
    }

    private void SetCaretIndex()
    {
        // Puts the caret after the typed characters plus one dash per full group of five; for
        // example, 7 typed characters give 7 + 7/5 = 8, which is just after the second character
        // of the second group.
        CaretIndex = RemoveSeparatorChars().Length + (RemoveSeparatorChars().Length / 5);
    }

    protected override void OnPreviewTextInput(TextCompositionEventArgs e)
    {
        base.OnPreviewTextInput(e);
        var c = System.Convert.ToChar(e.Text);
        if ((!Char.IsDigit(c) && !Char.IsLetter(c)) || RemoveSeparatorChars().Length > 24)
        {
            e.Handled = true;
        }
    }

    private string AddSeparatorChars()
    {
        var s = RemoveSeparatorChars();
        var sb = new StringBuilder(s);
        var max = 25;

        for (int cnt = s.Length; cnt < max; cnt++)
        {
            sb.Append('_');
        }

        // Puts a dash after every run of five characters except the last one, because the
        // lookahead rejects a match that ends the string.
        string edit = Regex.Replace(sb.ToString(), ".{5}(?!$)", "$0-");
        SetCaretIndex();
        return edit.ToUpperInvariant();
    }
}
