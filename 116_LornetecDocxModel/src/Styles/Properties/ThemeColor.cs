namespace Lornetec.Docx.Model.Styles.Properties
{
    /// <summary>
    /// Theme colour a colour attribute refers to (ST_ThemeColor, w:themeColor and w:themeFill).
    /// </summary>
    public enum ThemeColor
    {
        Dark1,
        Light1,
        Dark2,
        Light2,
        Accent1,
        Accent2,
        Accent3,
        Accent4,
        Accent5,
        Accent6,
        Hyperlink,
        FollowedHyperlink,
        None,
        Background1,
        Text1,
        Background2,
        Text2,
    }
}
