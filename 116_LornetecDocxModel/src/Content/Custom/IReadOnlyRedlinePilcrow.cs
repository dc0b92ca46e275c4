namespace Lornetec.Docx.Model.Content.Custom
{
    /// <summary>
    /// Pilcrow written into a redline as a styled run.
    /// </summary>
    public interface IReadOnlyRedlinePilcrow : IReadOnlyStyledRunContent
    {
    }
}
