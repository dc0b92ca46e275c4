namespace Lornetec.Docx.Model.Styles.Properties
{
    /// <summary>
    /// Two hint values: Default or EastAsia, with Default as zero.
    /// </summary>
    public enum Hint { Default, EastAsia }
}
