namespace Lornetec.Docx.Layout.Parsing;

/// <summary>A decoded token of field instruction text and the source span it was decoded from: Start is the
/// index of its first source character (after an opening quote or sentinel), End the index where it ends
/// (a closing quote or sentinel, else the separator or the instruction end).</summary>
internal readonly record struct TokenSpan(string Text, int Start, int End);
