using System;
using System.Drawing;

namespace Lornetec.Docx.Common.Settings
{
    /// <summary>
    /// Defines the properties of a cell's text.
    /// </summary>
    [Serializable]
    public record ExcelCellTextStyle
    {
        /// <summary>
        /// Sets the colour for the cell text. <see cref="Color.Black"/> by default.
        /// </summary>
        public Color TextColour { get; init; }

        /// <summary>
        /// Sets the text decoration for the cell text.
        /// </summary>
        public CellTextDecoration TextDecoration { get; init; }
        
        /// <inheritdoc cref="ExcelCellTextStyle"/>
        public ExcelCellTextStyle()
        {
            // Black applies only when an initializer leaves TextColour unset. TextDecoration keeps
            // the enum's zero value.
            TextColour = Color.Black;
        }
    }
}
