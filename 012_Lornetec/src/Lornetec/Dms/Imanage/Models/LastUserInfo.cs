/*
 * Same shape as the author model: required AllowLogon and IsExternal booleans, bound by
 * Newtonsoft.Json to the snake_case keys allow_logon and is_external.
 */
using Lornetec.Dms.Imanage.Models;
using Newtonsoft.Json;
using Lornetec.Json;

namespace Lornetec.Dms.Imanage.Models;

[System.Serializable]
[Newtonsoft.Json.JsonObjectAttribute(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.SnakeCaseNamingStrategy))]
internal sealed class LastUserInfo
{
    public required bool AllowLogon
    {
        get;
        init;
    }

    public required bool IsExternal
    {
        get;
        init;
    }
}
