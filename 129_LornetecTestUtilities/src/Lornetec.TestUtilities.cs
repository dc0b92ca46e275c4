/*
 * Provides three kinds of test helper. AiRedlineNoteReferences scans markdown with two regular
 * expressions and reports note references that have no declaration. AssertionExtensions parses
 * JSON message strings and checks their task, args and kwargs fields with FluentAssertions.
 * BridgeContractCheck walks an assembly by reflection, pairs each type carrying an attribute named
 * BridgeContractAttribute with the type given as that attribute's first argument, and recursively
 * compares their properties by wire name, shape and nullability, collecting problem strings
 * instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard.Extensions;
using FluentAssertions;
using Newtonsoft.Json.Linq;

namespace Lornetec.TestUtilities
{
    public static class AiRedlineNoteReferences
    {
        /// <summary>
        /// Matches tokens such as [^fn1] or [^en2] that do not follow a backslash, are not exactly
        /// [^fn?] or [^en?], and run to the first closing bracket with no whitespace. A
        /// declaration's own token also matches, but it is in the declared set, so it is not
        /// reported.
        /// </summary>
        private static readonly Regex Reference = new Regex("(?<!\\\\)\\[\\^(?:fn|en)(?!\\?\\])[^\\]\\s]*\\]", RegexOptions.Compiled);

        /// <summary>
        /// Matches the same kind of token only at the start of a line and only when a colon and a
        /// space follow; group 1 holds the bare token for exact comparison.
        /// </summary>
        private static readonly Regex Declaration = new Regex("^(\\[\\^(?:fn|en)[^\\]\\s]*\\]): ", RegexOptions.Multiline | RegexOptions.Compiled);

        /// <summary>
        /// Returns each undeclared reference in text order, so a note used twice appears twice. For
        /// example, 'see [^fn1]' with no '[^fn1]: ' line gives ['[^fn1]'].
        /// </summary>
        public static IReadOnlyList<string> Dangling(string markdown)
        {
            // Bare carriage returns become newlines so the multiline ^ anchor sees those line
            // starts; otherwise a declaration after a lone \r would be missed.
            string item = markdown.Replace("\r\n", "\n").Replace("\r", "\n");
            HashSet<string> declared = new HashSet<string>();
            foreach (Match declaration in Declaration.Matches(item))
            {
                // Declarations are gathered before any reference is checked, so a note declared
                // after its use still counts.
                declared.Add(declaration.Groups[1].Value);
            }
            List<string> dangling = new List<string>();
            foreach (Match match in Reference.Matches(item))
            {
                if (!declared.Contains(match.Value))
                {
                    dangling.Add(match.Value);
                }
            }
            return dangling;
        }
    }

    public static class AssertionExtensions
    {
        /// <summary>
        /// Requires the task entry to equal the completed-comparison task name, and the args string
        /// to parse as a string array equivalent to the two ids; BeEquivalentTo ignores element
        /// order, so either order passes.
        /// </summary>
        public static void AssertBasicMessageMetadata(this string msg, string comparisonId, string accountId)
        {
            Dictionary<string, object> dictionary = msg.AssertNotNull(null, "AssertBasicMessageMetadata", "C:\\BuildAgent\\work\\5580cabdef57633d\\dotnet\\src\\Lornetec.TestUtilities\\AssertionExtensions.cs", 18).FromJson<Dictionary<string, object>>();
            dictionary.Should<string, object>().Contain(new KeyValuePair<string, object>("task", "api.tasks.receive_completed_comparison"));
            dictionary.Should<string, object>().ContainKey("args", "");
            dictionary["args"].ToString().AssertNotNull(null, "AssertBasicMessageMetadata", "C:\\BuildAgent\\work\\5580cabdef57633d\\dotnet\\src\\Lornetec.TestUtilities\\AssertionExtensions.cs", 23).FromJson<string[]>().Should().BeEquivalentTo(new string[2] { accountId, comparisonId });
        }

        /// <summary>
        /// Reads kwargs, then requires failed to be true, error_kind to equal expectedErrorKind,
        /// and error_details to contain each given fragment; with no fragments, only the first two
        /// checks apply.
        /// </summary>
        public static void AssertErrorMessage(this string msg, string expectedErrorKind, params string[] expectedErrorDetails)
        {
            JToken jToken = msg.AssertNotNull(null, "AssertErrorMessage", "C:\\BuildAgent\\work\\5580cabdef57633d\\dotnet\\src\\Lornetec.TestUtilities\\AssertionExtensions.cs", 31).FromJson<JObject>().SelectToken("kwargs").AssertNotNull(null, "AssertErrorMessage", "C:\\BuildAgent\\work\\5580cabdef57633d\\dotnet\\src\\Lornetec.TestUtilities\\AssertionExtensions.cs", 32);
            jToken.SelectToken("failed").AssertNotNull(null, "AssertErrorMessage", "C:\\BuildAgent\\work\\5580cabdef57633d\\dotnet\\src\\Lornetec.TestUtilities\\AssertionExtensions.cs", 34).Value<bool>()
                .Should()
                .BeTrue();
            jToken.SelectToken("error_kind").AssertNotNull(null, "AssertErrorMessage", "C:\\BuildAgent\\work\\5580cabdef57633d\\dotnet\\src\\Lornetec.TestUtilities\\AssertionExtensions.cs", 35).Value<string>()
                .Should()
                .Be(expectedErrorKind);
            string text = jToken.SelectToken("error_details").AssertNotNull(null, "AssertErrorMessage", "C:\\BuildAgent\\work\\5580cabdef57633d\\dotnet\\src\\Lornetec.TestUtilities\\AssertionExtensions.cs", 38).Value<string>();
            // Fragments are substring checks in any order: details 'file too large: 12 MB' pass
            // for both 'too large' and '12 MB'.
            foreach (string expected in expectedErrorDetails)
            {
                text.Should()
                    .Contain(expected);
            }
        }

        /// <summary>
        /// A null, empty or blank message fails the first check; a message without kwargs passes.
        /// </summary>
        public static void AssertMessageSuccess(this string msg)
        {
            msg.Should().NotBeNullOrWhiteSpace("No message received during the timeout");
            JToken jToken = msg.FromJson<JObject>().SelectToken("kwargs");
            // Any failed token under kwargs, whatever its value, raises the exception, which
            // carries error_details.
            if (jToken?.SelectToken("failed") != null)
            {
                string text = jToken.SelectToken("error_details").Value<string>();
                throw new InvalidOperationException("FAILURE RABBIT MESSAGE RECEIVED: " + text);
            }
        }
    }

    /// <summary>
    /// Reconciles the bridge's wire contract across the one place the two sides share it: the
    /// typed form of each inbound message, in TypeScript and in C#. A property is the same property
    /// when its wire name matches; a common one that TypeScript declares required but C# can send
    /// null is named, because TypeScript's strict checks hold it to the required claim.
    /// </summary>
    public static class BridgeContractCheck
    {
        /// <summary>
        /// Returns every problem for every contracted type, or an empty list when both sides agree.
        /// C# names come from wireName, while TypeScript names come from JsonName. Each root gets a
        /// fresh seen set, so a nested pair is checked under each root that reaches it.
        /// </summary>
        public static IReadOnlyList<string> Problems(Assembly assembly, Func<PropertyInfo, string> wireName)
        {
            List<string> problems = new List<string>();
            foreach (Type type in assembly.GetTypes())
            {
                Type? contract = ContractOf(type);
                if (contract != null)
                {
                    CompareObject(type, contract, type.Name, wireName, problems, new HashSet<(Type, Type)>());
                }
            }
            return problems;
        }

        public static IReadOnlyList<Type> Contracted(Assembly assembly)
        {
            return [.. assembly.GetTypes().Where((Type type) => ContractOf(type) != null)];
        }

        private static Type? ContractOf(Type type)
        {
            // Matched by simple attribute name, not by type; if the first constructor argument is
            // not a Type, the result is null and the type is skipped.
            return type.GetCustomAttributesData().FirstOrDefault((CustomAttributeData data) => data.AttributeType.Name == "BridgeContractAttribute")?.ConstructorArguments[0].Value as Type;
        }

        private static void CompareObject(Type csharp, Type typeScript, string path, Func<PropertyInfo, string> wireName, List<string> problems, HashSet<(Type, Type)> seen)
        {
            // Recording the pair first stops self- and mutually-referencing types from recursing
            // forever; a pair reached again under the same root is not reported twice.
            if (!seen.Add((csharp, typeScript)))
            {
                return;
            }
            NullabilityInfoContext nullabilityInfoContext = new NullabilityInfoContext();
            // Keys are ordinal and case-sensitive, so 'userId' and 'UserId' differ; two properties
            // with the same wire name on one side make ToDictionary throw.
            Dictionary<string, PropertyInfo> typeScriptProperties = typeScript.GetProperties().ToDictionary(JsonName, StringComparer.Ordinal);
            Dictionary<string, PropertyInfo> csharpProperties = (from property in csharp.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                                                            where property.GetIndexParameters().Length == 0 && !IsIgnored(property)
                                                            select property).ToDictionary(wireName, StringComparer.Ordinal);
            // One-sided names are reported first, each group sorted ordinally, so their order does
            // not depend on reflection order.
            foreach (string typeScriptOnlyName in typeScriptProperties.Keys.Except(csharpProperties.Keys).OrderBy((string name) => name, StringComparer.Ordinal))
            {
                problems.Add($"{path}: TypeScript has '{typeScriptOnlyName}' ({typeScript.Name}), C# has no such property.");
            }
            foreach (string csharpOnlyName in csharpProperties.Keys.Except(typeScriptProperties.Keys).OrderBy((string name) => name, StringComparer.Ordinal))
            {
                problems.Add($"{path}: C# sends '{csharpOnlyName}', which {typeScript.Name} does not declare.");
            }
            foreach (var (key, typeScriptProperty) in typeScriptProperties)
            {
                if (!csharpProperties.TryGetValue(key, out var csharpProperty))
                {
                    continue;
                }
                // Only a required TypeScript property paired with a nullable C# one is reported:
                // TypeScript string Name against C# string? Name adds a problem, but the reverse
                // does not.
                if (!IsNullable(nullabilityInfoContext.Create(typeScriptProperty)) && IsNullable(nullabilityInfoContext.Create(csharpProperty)))
                {
                    problems.Add(path + "." + key + ": TypeScript says it is always there; C# can send null.");
                }
                // Shape is still compared after a nullability problem, so one property can yield
                // two messages.
                CompareType(csharpProperty.PropertyType, typeScriptProperty.PropertyType, path + "." + key, wireName, problems, seen);
            }
        }

        /// <summary>
        /// Branches on the TypeScript type: scalar shapes check the C# type and return, collections
        /// recurse with [] appended to the path, and interfaces recurse as objects. Any other
        /// TypeScript type adds no problem.
        /// </summary>
        private static void CompareType(Type csharp, Type typeScript, string path, Func<PropertyInfo, string> wireName, List<string> problems, HashSet<(Type, Type)> seen)
        {
            // Nullable<T> is unwrapped because nullability is judged in CompareObject, so int?
            // against double compares int with double.
            csharp = Nullable.GetUnderlyingType(csharp) ?? csharp;
            typeScript = Nullable.GetUnderlyingType(typeScript) ?? typeScript;
            if (typeScript == typeof(object))
            {
                return;
            }
            if (typeScript == typeof(string))
            {
                // Besides string, C# enums, DateTime, DateTimeOffset and Guid are accepted for a
                // TypeScript string.
                if (csharp != typeof(string) && !csharp.IsEnum && csharp != typeof(DateTime) && csharp != typeof(DateTimeOffset) && csharp != typeof(Guid))
                {
                    problems.Add(path + ": TypeScript reads a string, C# sends " + csharp.Name + ".");
                }
                return;
            }
            if (typeScript == typeof(bool))
            {
                if (csharp != typeof(bool))
                {
                    problems.Add(path + ": TypeScript reads a boolean, C# sends " + csharp.Name + ".");
                }
                return;
            }
            if (typeScript == typeof(int) || typeScript == typeof(long))
            {
                if (!IsInteger(csharp))
                {
                    problems.Add(path + ": TypeScript reads an integer (@integer), C# sends " + csharp.Name + ".");
                }
                return;
            }
            if (typeScript == typeof(double))
            {
                if (!IsInteger(csharp) && csharp != typeof(double) && csharp != typeof(float) && csharp != typeof(decimal))
                {
                    problems.Add(path + ": TypeScript reads a number, C# sends " + csharp.Name + ".");
                }
                return;
            }
            if (typeScript.IsEnum)
            {
                // Any C# enum or string matches; enum members are not compared.
                if (!csharp.IsEnum && csharp != typeof(string))
                {
                    problems.Add($"{path}: TypeScript reads one of {typeScript.Name}'s values, C# sends {csharp.Name}.");
                }
                return;
            }
            // Dictionaries are tested before lists because they are also enumerable; ElementType
            // returns null for them, so they are never compared as lists of pairs.
            Type? typeScriptValueType = DictionaryValueType(typeScript);
            if (typeScriptValueType != null)
            {
                Type? csharpValueType = DictionaryValueType(csharp);
                if (csharpValueType != null)
                {
                    // Dictionary<string, int> against IReadOnlyDictionary<string, double> compares
                    // int with double at path 'Msg.totals[]'.
                    CompareType(csharpValueType, typeScriptValueType, path + "[]", wireName, problems, seen);
                }
                else
                {
                    problems.Add(path + ": TypeScript reads an object keyed by string, C# sends " + csharp.Name + ".");
                }
                return;
            }
            Type? typeScriptElementType = ElementType(typeScript);
            if (typeScriptElementType != null)
            {
                Type? csharpElementType = ElementType(csharp);
                if (csharpElementType != null)
                {
                    CompareType(csharpElementType, typeScriptElementType, path + "[]", wireName, problems, seen);
                }
                else
                {
                    problems.Add(path + ": TypeScript reads a list, C# sends " + csharp.Name + ".");
                }
                return;
            }
            if (typeScript.IsInterface)
            {
                // A C# type whose own contract names this interface is checked as a root by
                // Problems when it lies in the scanned assembly, so it is not walked here.
                if (ContractOf(csharp) == typeScript)
                {
                    return;
                }
                if (csharp.IsPrimitive || csharp == typeof(string) || csharp.IsEnum)
                {
                    problems.Add($"{path}: TypeScript reads an object ({typeScript.Name}), C# sends {csharp.Name}.");
                }
                else
                {
                    CompareObject(csharp, typeScript, path, wireName, problems, seen);
                }
            }
        }

        private static bool IsInteger(Type type)
        {
            // True only for int, long, short, byte, uint and ulong.
            if (!(type == typeof(int)) && !(type == typeof(long)) && !(type == typeof(short)) && !(type == typeof(byte)) && !(type == typeof(uint)))
            {
                return type == typeof(ulong);
            }
            return true;
        }

        /// <summary>
        /// Gives the value type of the first string-keyed IDictionary or IReadOnlyDictionary the
        /// type is or implements; other key types yield null.
        /// </summary>
        private static Type? DictionaryValueType(Type type)
        {
            return (from face in InterfacesOf(type)
                    where face.IsGenericType && (face.GetGenericTypeDefinition() == typeof(IReadOnlyDictionary<,>) || face.GetGenericTypeDefinition() == typeof(IDictionary<,>)) && face.GetGenericArguments()[0] == typeof(string)
                    select face).FirstOrDefault()?.GetGenericArguments()[1];
        }

        private static Type? ElementType(Type type)
        {
            // string implements IEnumerable<char>, so it would otherwise look like a list.
            if (type == typeof(string) || DictionaryValueType(type) != null)
            {
                return null;
            }
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            Type? element = (from face in InterfacesOf(type)
                             where face.IsGenericType && face.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                             select face).FirstOrDefault()?.GetGenericArguments()[0];
            // A non-generic collection gets object, which accepts any element on the TypeScript
            // side; a non-enumerable type gives null.
            if (element == null)
            {
                if (!typeof(IEnumerable).IsAssignableFrom(type))
                {
                    return null;
                }
                element = typeof(object);
            }
            return element;
        }

        private static IEnumerable<Type> InterfacesOf(Type type)
        {
            // GetInterfaces omits the interface itself, so it is prepended; otherwise a property
            // declared as IEnumerable<T> would not be recognised.
            Type[] self = (type.IsInterface ? new Type[1] { type } : System.Array.Empty<Type>());
            return self.Concat(type.GetInterfaces());
        }

        private static bool IsNullable(NullabilityInfo info)
        {
            if (info.ReadState != NullabilityState.Nullable)
            {
                return Nullable.GetUnderlyingType(info.Type) != null;
            }
            return true;
        }

        private static string JsonName(PropertyInfo property)
        {
            // Takes the first string constructor argument of JsonPropertyAttribute or
            // JsonPropertyNameAttribute, matched by name so either JSON library works, falling
            // back to the property name.
            return property.GetCustomAttributesData().Where((CustomAttributeData data) => data.AttributeType.Name == "JsonPropertyAttribute" || data.AttributeType.Name == "JsonPropertyNameAttribute").Select((CustomAttributeData data) => data.ConstructorArguments.FirstOrDefault().Value as string)
                .FirstOrDefault((string? name) => name != null)
                ?? property.Name;
        }

        private static bool IsIgnored(PropertyInfo property)
        {
            // Only a JsonIgnoreAttribute without a Condition argument hides a property; setting
            // any Condition keeps it in the comparison.
            return property.GetCustomAttributesData().Any(delegate (CustomAttributeData data)
            {
                if (data.AttributeType.Name != "JsonIgnoreAttribute")
                {
                    return false;
                }
                return !data.NamedArguments.Any((CustomAttributeNamedArgument argument) => argument.MemberName == "Condition");
            });
        }
    }
}
