namespace Lornetec.Bind.Types
{
    /// <summary>
    /// An email destination.
    /// </summary>
    public sealed record ExportDestinationEmailDto : ExportDestinationDto;
}
