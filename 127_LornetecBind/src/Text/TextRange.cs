namespace Lornetec.Bind.Text;

/// <summary>A run of a page's text: its page, first character and character count.</summary>
public readonly record struct TextRange(int Page, int Start, int Length);
