namespace Lornetec.Bind.Text;

/// <summary>
/// Holds SHA-256 hex digests for the shipped PII model and vocabulary files, plus the relative
/// folder that holds them.
/// </summary>
public static class ShippedPiiModel
{
    public const string ModelSha256 = "40E94266F077C088D3DDA3E12FE7BE8FAA1CAE862C3E3FE84B799439C509095A";
    public const string VocabSha256 = "07ECED375CEC144D27C900241F3E339478DEC958F92FDDBC551F295C992038A3";
    public const string Folder = "models/bert-small-pii";
}
