/*
 * Holds the styling used to mark up changes in a spreadsheet: text styles for inserted and deleted
 * text, plus colours for changed cell values and formulas and for inserted or deleted rows and
 * columns. JSON property names are camelCased, and each Color is read and written through
 * Json.ColorToHexConverter.
 */
using System;
using System.Drawing;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Xlsx.ChangeList.DTO
{
    [Serializable]
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record ExcelRedlineMarkupDto
    {
        /// <summary>
        /// Every member is required, so an object initializer must set all eight, and init makes
        /// the record unchangeable afterwards.
        /// </summary>
        public required ExcelTextStyleDto InsertedTextStyle { get; init; }
        public required ExcelTextStyleDto DeletedTextStyle { get; init; }

        [JsonConverter(typeof(Json.ColorToHexConverter))]
        public required Color ChangedCellValueColour { get; init; }

        [JsonConverter(typeof(Json.ColorToHexConverter))]
        public required Color ChangedCellFormulaColour { get; init; }

        [JsonConverter(typeof(Json.ColorToHexConverter))]
        public required Color DeletedRowColour { get; init; }
        
        [JsonConverter(typeof(Json.ColorToHexConverter))]
        public required Color InsertedRowColour { get; init; }
        
        [JsonConverter(typeof(Json.ColorToHexConverter))]
        public required Color DeletedColumnColour { get; init; }
        
        [JsonConverter(typeof(Json.ColorToHexConverter))]
        public required Color InsertedColumnColour { get; init; }
    }
}
