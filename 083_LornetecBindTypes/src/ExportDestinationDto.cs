using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types
{
    /// <summary>
    /// Base of the export destinations; the <c>kind</c> property selects the
    /// concrete destination.
    /// </summary>
    [JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
    [JsonDerivedType(typeof(ExportDestinationEmailDto), "email")]
    [JsonDerivedType(typeof(ExportDestinationDmsDto), "dms")]
    [JsonDerivedType(typeof(ExportDestinationFileDto), "file")]
    [JsonDerivedType(typeof(ExportDestinationOpenDto), "open")]
    public abstract record ExportDestinationDto;
}
