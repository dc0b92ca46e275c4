/*
 * Describes a named profile with its policy rules, string timestamps, an error text and a profile
 * type, serialized with camel-case names. The interface reads Rules as a fresh copy on each get,
 * and Type converts both ways between two enums.
 */
using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Types.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
[Serializable]
public record ProfileDto: IProfileDto
{
    private string _id = "";
    private string _name = "";
    /// <summary>
    /// Created, Updated and Error start as null despite their non-nullable type, so readers must
    /// handle null until these are set.
    /// </summary>
    private string _created = null!;
    private string _updated = null!;
    private List<PolicyRuleDto> _rules = new List<PolicyRuleDto>();
    private string _error = null!;
    private ProfileType _type = ProfileType.User;

    public string Id
    {
        get => _id;
        set => _id = value;
    }

    public string Name
    {
        get => _name;
        set => _name = value;
    }

    public string Created
    {
        get => _created;
        set => _created = value;
    }

    public string Updated
    {
        get => _updated;
        set => _updated = value;
    }

    public List<PolicyRuleDto> Rules
    {
        get => _rules;
        set => _rules = value;
    }

    public string Error
    {
        get => _error;
        set => _error = value;
    }

    /// <summary>
    /// Writes Type as a camel-case string instead of a number; it starts as User.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public ProfileType Type
    {
        get => _type;
        set => _type = value;
    }

    List<IPolicyRuleDto> IProfileDto.Rules { get => Rules.ConvertAll<IPolicyRuleDto>(r => r); set => throw new NotSupportedException("Use the concrete Rules property"); }

    /// <summary>
    /// Both casts map members by their underlying numeric value, not by name.
    /// </summary>
    EProfileType IProfileDto.Type { get => (EProfileType)Type; set => Type = (ProfileType)value; }
}
