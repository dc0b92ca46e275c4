namespace Lornetec.Dms.Imanage.Adapters;

public partial record ImanageFileDescriptor
{
    /// <summary>
    /// A document in the user's personal (My Documents) workspace rather than a shared library
    /// workspace; its library id names the personal space.
    /// </summary>
    internal bool IsPersonalWorkspace =>
        Library?.StartsWith("Personal", System.StringComparison.OrdinalIgnoreCase) == true;
}
