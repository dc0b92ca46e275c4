namespace Lornetec.Bind.Text;

/// <summary>
/// Object actions: remove the object, or clear only its value.
/// </summary>
public enum ObjectAction
{
    Remove = 0,
    ClearValue = 1,
}
