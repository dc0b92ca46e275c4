/*
 * Reads document settings from the first settings part related to the main part, locating and
 * parsing it lazily on first access.
 */
using System;
using System.Linq;

using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Opc;
using Lornetec.Xml;

namespace Lornetec.Docx.Model;

public sealed class SettingsPart
{
    internal SettingsPart(OpcPart mainPart)
    {
        _lazySettings = new Lazy<XElement?>(()
            => ModelPackage.GetRelatedParts(mainPart, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/settings")
                .Select(static settings =>
                    ModelPartContext.FromOpc(settings.Part).ToXDocument()?.Root
                )
                .FirstOrDefault()
        );
    }

    /// <summary>
    /// Only a converted value of true yields true; a missing settings root or any non-true result
    /// gives false.
    /// </summary>
    public bool EvenAndOddHeaders
        => Conversions.CtOnOffToBool(_lazySettings.Value?.Element(XNames.W.evenAndOddHeaders)) is true;

    private readonly Lazy<XElement?> _lazySettings;
}
