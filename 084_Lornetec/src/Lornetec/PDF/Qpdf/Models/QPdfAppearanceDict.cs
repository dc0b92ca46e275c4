/*
 * Reads an appearance dictionary, where /N comes from GetKey and /R or /D fall back to /N when
 * missing.
 */
namespace Lornetec.PDF.Qpdf.Models;

public sealed class QPdfAppearanceDict
{
    private readonly QPdfDict _dict;

    public QPdfAppearanceDict(QPdfDict dict)
    {
        _dict = dict;
    }

    public QPdfObject NormalAppearance => _dict.GetKey("/N");

    public QPdfObject RolloverAppearance =>
        _dict.GetValueOrDefault<QPdfObject>("/R") ?? NormalAppearance;

    public QPdfObject DownAppearance =>
        _dict.GetValueOrDefault<QPdfObject>("/D") ?? NormalAppearance;
}
