/*
 * Holds two required boolean flags, AllowLogon and IsExternal, which Newtonsoft.Json maps to the
 * snake_case keys allow_logon and is_external.
 */
using Lornetec.Dms.Imanage.Rest;

namespace Lornetec.Dms.Imanage.Models;

[System.Serializable]
[Newtonsoft.Json.JsonObjectAttribute(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.SnakeCaseNamingStrategy))]
internal sealed class AuthorInfo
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
