using System.Collections.Generic;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Tables
{
    /// <summary>
    ///     Mapping of table ids to the encoding chars of tables that should be aligned against each other.
    /// </summary>
    internal class PreAlignedTables
    {
        private readonly Dictionary<string, char> tablePairs = new Dictionary<string, char>();

        /// <summary>
        ///     Add a new table pairing to the dictionary.
        /// </summary>
        public void Add(IReadOnlyXElement table, char encodingChar)
        {
            // A table without a uuid fails the assertion, and adding the same table twice throws
            // because the dictionary rejects duplicate keys.
            tablePairs.Add(table.AttributeValue(Lornetec.Docx.Schema.DR.uuid).AssertNotNull(), encodingChar);
        }

        /// <summary>
        ///     Gets the encoding char of the table, or <paramref name="defaultChar" /> if the table
        ///     has not been pre-aligned.
        /// </summary>
        public char GetEncodingCharOrDefault(IReadOnlyXElement table, char defaultChar)
        {
            // Lookup is by uuid, so the same element read in either body must carry the same uuid
            // to be found.
            if (!tablePairs.TryGetValue(table.AttributeValue(Lornetec.Docx.Schema.DR.uuid).AssertNotNull(), out var tableMatchChar))
            {
                return defaultChar;
            }

            return tableMatchChar;
        }
    }
}
