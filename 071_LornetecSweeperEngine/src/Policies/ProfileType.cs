using Newtonsoft.Json;
using Lornetec.Json;
using Lornetec.Sweeper.Engine.Reports;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;

namespace Lornetec.Sweeper.Engine.Policies
{
    /// <summary>
    /// With no converter of its own, default settings write this as a number (BuiltIn 0, Admin 1,
    /// User 2), so order matters.
    /// </summary>
    public enum ProfileType
    {

        BuiltIn,
        Admin,
        User,
    }

    /// <summary>
    /// Members are written as camelCase strings, for example Pdf as "pdf".
    /// </summary>
    [JsonConverter(typeof(CamelCaseStringEnumConverter))]
    public enum DocumentFamily
    {
        Pdf,
        Word,
        Slides,
        Excel,
        Image,
        /// <summary>
        /// A stored rule whose family text names none of the above (read by 131's profile storage);
        /// no file belongs to it.
        /// </summary>
        Unknown,
    }
}
