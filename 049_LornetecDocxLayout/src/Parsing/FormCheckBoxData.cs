namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// The Word form checkbox owned by one source paragraph. Left as a record: it is compared by membership
/// and full value, including last-rendered selected state and exact source size.
/// </summary>
internal sealed record FormCheckBoxData(double? ExactSizePoints, bool Checked);
