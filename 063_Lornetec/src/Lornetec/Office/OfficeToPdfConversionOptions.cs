/*
 * Init-only settings for an Office to PDF conversion; by default the password is empty, PagesCount
 * is -1, comments are shown and every other flag is off.
 */
using Lornetec.Docx.Common.Settings;

namespace Lornetec.Office;

public class OfficeToPdfConversionOptions
{
    public string Password { get; init; }

    public bool OutputBookmarks { get; init; }

    public int PagesCount { get; init; }

    public RedlineSettings? RedlineSettings { get; init; }

    public bool ShowRevisions { get; init; }

    public bool ShowComments { get; init; }

    public OfficeToPdfConversionOptions()
    {
        Password = string.Empty;
        PagesCount = -1;

        this.ShowComments = true;
    }
}
