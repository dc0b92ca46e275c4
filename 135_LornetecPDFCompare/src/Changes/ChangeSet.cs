/*
 * Holds the serialized result of a comparison: a schema version, the list of changes, the header
 * and footer regions excluded on each side, and optional move records. The full constructor and
 * Build both stamp Version with CurrentSchemaVersion, while the parameterless constructor leaves
 * it at 0. CheckIfChangesAreVersion2Plus peeks at raw JSON to tell this object shape from the
 * array shape.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Newtonsoft.Json;

#nullable enable

namespace Lornetec.PDF.Compare.Changes
{
    [DataContract]
    [Serializable]
    public class ChangeSet
    {
        public const int CurrentSchemaVersion = 8;

        [DataMember(Name = "version")]
        public int Version { get; private set; }
        [DataMember(Name = "changes")]
        public IReadOnlyList<Change> Changes { get; private set; }
        [DataMember(Name = "ignoredRegions", EmitDefaultValue = false)]
        public IgnoredRegions IgnoredRegions { get; private set; }
        [DataMember(Name = "moves", EmitDefaultValue = false)]
        public IReadOnlyList<SerializedMove>? Moves { get; private set; }

        /// <summary>
        /// Leaves every property at its default, so Version is 0 and Changes is null until
        /// something assigns them.
        /// </summary>
        public ChangeSet()
        {
        }

        public ChangeSet(IReadOnlyList<Change> changes, IgnoredRegions ignoredRegions, IReadOnlyList<SerializedMove>? moves)
        {
            Version = CurrentSchemaVersion;
            Changes = changes;
            IgnoredRegions = ignoredRegions;
            Moves = moves;
        }

#nullable disable
        /// <summary>
        /// IgnoredRegions and Moves stay null here, and with EmitDefaultValue false they are left
        /// out when serialized.
        /// </summary>
        public static ChangeSet Build(Change[] changes)
        {
            return new ChangeSet
            {
                Changes = changes,
                Version = CurrentSchemaVersion
            };
        }
        // Checks whether the changes are version 2+,
        // with the assumption that legacy Changes.json starts with a [
        public static bool CheckIfChangesAreVersion2Plus(string changesAsStr)
        {
            using (var reader = new StringReader(changesAsStr))
            using (var jreader = new JsonTextReader(reader))
            {
                // Only the first token is read, and leading whitespace is skipped. A leading {
                // returns true, a leading [ returns false, and an empty string yields no token, so
                // it also returns false.
                jreader.Read(); return jreader.TokenType == JsonToken.StartObject;
            }
        }
    }
}
