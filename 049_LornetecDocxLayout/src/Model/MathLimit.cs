namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// Limit above (<see cref="Upper"/> <see langword="true"/>, <c>m:limUpp</c>) or below (<see langword="false"/>,
/// <c>m:limLow</c>) its <see cref="Base"/>.
/// </summary>
internal sealed record MathLimit(bool Upper, MathArgument Base, MathArgument Limit)
    : MathNode;
