/*
 * Carries an ExifTool run's success flag, result and warnings, with the one-file status text
 * removed and trimmed; converts implicitly to bool via IsSuccess.
 */
namespace Lornetec.Sweeper.Engine.Media;

public readonly struct ExifToolResponse
{
    public bool IsSuccess { get; }
    public string Result { get; }
    public string Warnings { get; }
    public ExifToolResponse(bool isSuccess, string result, string warnings = "")
    {
        IsSuccess = isSuccess;
        Result = result;
        Warnings = warnings
            .Replace("1 image files updated", "")
            .Trim();
    }

    public static implicit operator bool(ExifToolResponse r) => r.IsSuccess;
}
