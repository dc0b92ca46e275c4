/*
 * A record wrapping one string identifier, so equality compares Value; ToString returns the bare
 * Value, and a ComparisonId converts implicitly.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard;
using Newtonsoft.Json;

namespace Lornetec.DesktopCommunicationUtils
{
    [Serializable]
    [JsonConverter(typeof(ToStringConverter<ContextId>))]
    public record ContextId(string Value)
    {
        /// <summary>
        /// A null ComparisonId converts to null, and the attribute tells nullability analysis so;
        /// any other value becomes a ContextId with the same Value.
        /// </summary>
        [return: NotNullIfNotNull("comparisonId")]
        public static implicit operator ContextId?(ComparisonId? comparisonId)
            => comparisonId is not null ? new ContextId(comparisonId.Value) : null;

        public override string ToString()
            => Value;
    }
}
