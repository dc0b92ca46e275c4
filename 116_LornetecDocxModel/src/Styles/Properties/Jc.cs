namespace Lornetec.Docx.Model.Styles.Properties
{
    /// <summary>
    /// Horizontal alignment of a paragraph or table (ST_Jc, the w:val of w:jc).
    /// </summary>
    public enum Jc
    {
        Start,
        Center,
        End,
        Both,
        MediumKashida,
        Distribute,
        NumTab,
        HighKashida,
        LowKashida,
        ThaiDistribute,
        Left,
        Right,
    }
}
