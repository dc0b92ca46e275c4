/*
 * Contract resolver that reports no converter for concrete types assignable to RequestBase, so
 * they deserialize by their default contracts; abstract and unrelated types resolve as usual.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace Lornetec.DesktopCommunicationUtils.Messages
{

    public class BaseSpecifiedConcreteClassConverter : DefaultContractResolver
    {
        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            if (typeof(RequestBase).IsAssignableFrom(objectType) && !objectType.IsAbstract)
                return null; // pretend RequestBaseJsonConverter is not specified (thus avoiding a stack overflow)
            return base.ResolveContractConverter(objectType);
        }
    }
}
