/*
 * Builds regex patterns matching the colours a redline setting gives a change type: the text
 * colour and cell highlight of its resolved styles. Unset colours are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Lornetec.Html.Compare.Formatting;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Compare.AcceptReject
{
    /// <summary>
    /// Each set colour yields an escaped hex pattern and an rgb() pattern allowing spaces, so
    /// colour (255, 0, 0) matches "rgb( 255,0 , 0 )".
    /// </summary>
    internal static class RedlineSignature
    {
        /// <summary>
        /// Web colours, from the hex and <c>rgb()</c> forms for the change styles.
        /// </summary>
        private static IEnumerable<string> Signatures(Lornetec.Docx.Common.Settings.RedlineSettings redlines,
            ChangeType type) =>
            new[]
            {
                    redlines.ResolveTextStyle(type)?.TextColor,
                    redlines.ResolveCellStyle(type)?.HighlightColor,
                }
                .Where(colour => colour.HasValue)
                .Select(colour => colour!.Value)
                .SelectMany(colour => new[]
                {
                    Regex.Escape(colour.ToHexRgb(true)),
                    $@"rgb\(\s*{colour.R}\s*,\s*{colour.G}\s*,\s*{colour.B}\s*\)",
                });
    }
}
