using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.Dms;

/// <summary>
/// Serialised as member names, so renaming a member changes the JSON that is stored or exchanged.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum FileSource
{
    Local,
    Imanage,
    SharePoint,
    NetDocuments,
    Text,
    Renvobex,
    Quaritra,
    Worldox,
    OneDrive,
    /// <summary>The file manager's own markers for a managed provider's save and folder pick.</summary>
    Managed,
}
