namespace Lornetec.CompareTool.Core
{
    using System.Runtime.Serialization;
    using Utilities.NetStandard.Extensions;

    /// <summary>
    /// Extension methods for <see cref="ArtifactIdentifiers"/>.
    /// </summary>
    public static class ArtifactIdentifiersExtensions
    {
        /// <summary>
        /// Gets the string value from the EnumMember attribute, or the enum name if not found.
        /// </summary>
        public static string ToStringValue(this ArtifactIdentifiers artifactId)
        {
            // GetMember by name assumes a defined enum value. For an undefined numeric value,
            // ToString gives digits and fieldInfo[0] throws.
            var fieldInfo = typeof(ArtifactIdentifiers).GetMember(artifactId.ToString());
            var attributes = fieldInfo[0].GetCustomAttributes(typeof(EnumMemberAttribute), false);

            if (attributes.Length > 0)
            {
                var enumMember = (EnumMemberAttribute)attributes[0];
                // An EnumMember attribute without a Value falls back to the enum name.
                return enumMember.Value ?? artifactId.ToString();
            }

            return artifactId.ToString();
        }

        /// <summary>
        /// Converts a string value back to ArtifactIdentifiers.
        /// Returns null if no matching identifier found.
        /// </summary>
        public static ArtifactIdentifiers? FromStringValue(string stringValue)
        {
            // The match is exact and case-sensitive against EnumMember values only. Members
            // without the attribute can never be found by name, so ToStringValue does not
            // round-trip for them.
            foreach (var field in typeof(ArtifactIdentifiers).GetFields())
            {
                var attributes = field.GetCustomAttributes(typeof(EnumMemberAttribute), false);
                if (attributes.Length > 0)
                {
                    var enumMember = (EnumMemberAttribute)attributes[0];
                    if (enumMember.Value == stringValue)
                    {
                        // GetFields without binding flags returns only the public static enum
                        // members, so GetValue(null) is valid here.
                        return (ArtifactIdentifiers)field.GetValue(null).AssertNotNull();
                    }
                }
            }

            return null;
        }
    }
}
