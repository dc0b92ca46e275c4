namespace Lornetec.CDiff.LocalCleanup
{
    /// <summary>
    /// Which side of a Del/Ins operation is being looked at: the deleted (left) text or the
    /// inserted (right) text.
    /// </summary>
    internal enum MemberWhich
    {
        Del,
        Ins
    }
}
