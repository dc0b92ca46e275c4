/*
 * Required init-only AllowLogon and IsExternal flags, matching the author and last-user models, so
 * C# object initializers must set both; JSON keys are snake_case.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Lornetec.Dms.Imanage.Rest;
using Lornetec.Json;

namespace Lornetec.Dms.Imanage.Models;

[System.Serializable]
[Newtonsoft.Json.JsonObjectAttribute(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.SnakeCaseNamingStrategy))]
internal sealed class OperatorInfo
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
