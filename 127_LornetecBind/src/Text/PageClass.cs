namespace Lornetec.Bind.Text;

/// <summary>
/// Five page classes, where Text is zero and so default(PageClass).
/// </summary>
public enum PageClass
{
    Text = 0,
    Photo = 1,
    Handwriting = 2,
    Drawing = 3,
    Blank = 4,
}
