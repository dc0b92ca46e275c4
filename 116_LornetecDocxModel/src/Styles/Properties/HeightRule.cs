namespace Lornetec.Docx.Model.Styles.Properties
{
    /// <summary>
    /// How a height value applies: auto, exact, or as a minimum.
    /// </summary>
    public enum HeightRule { Auto, Exact, AtLeast }
}
