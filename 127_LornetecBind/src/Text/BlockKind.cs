namespace Lornetec.Bind.Text;

/// <summary>
/// Two block kinds, where Equal is zero and so the default.
/// </summary>
public enum BlockKind
{
    Equal = 0,
    Move = 1,
}
