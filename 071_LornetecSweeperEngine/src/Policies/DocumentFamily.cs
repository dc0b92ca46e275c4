using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lornetec.Utilities.NetStandard.Json;

namespace Lornetec.Sweeper.Engine.Policies;

/// <summary>
/// The family of a supported document.
/// </summary>
[JsonConverterAttribute(typeof(CamelCaseStringEnumConverter))]
public enum DocumentFamily
{
    /// <summary>PDF documents.</summary>
    Pdf,

    /// <summary>Word documents.</summary>
    Word,

    /// <summary>PowerPoint presentations.</summary>
    Slides,

    /// <summary>Excel workbooks.</summary>
    Excel,

    /// <summary>Images.</summary>
    Image
}
