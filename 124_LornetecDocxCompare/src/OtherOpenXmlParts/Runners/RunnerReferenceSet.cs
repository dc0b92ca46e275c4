/*
 * Reads one sectPr element's header or footer references into three relationship ids (Default,
 * First, Even), plus whether the section has a title page. Instances are built only through From,
 * which keys each reference by its w:type attribute. GetId then maps a RunnerType to the stored
 * id. A null id means the section declares no reference of that type, which the collection reads
 * as "inherit from an earlier section".
 */
using System;
using System.Linq;
using Lornetec.Docx.Compare.Preprocessing;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Utils;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Model.Runners;

namespace Lornetec.Docx.Compare.OtherOpenXmlParts.Runners;

/// <summary>
/// Holds the ids of a section's default, first and even header/footer references,
/// and whether the section has a distinct title page.
/// </summary>
internal class RunnerReferenceSet
{
    private readonly string _defaultRefId;
    private readonly string _firstRefId;
    private readonly string _evenRefId;
    private readonly bool _hasTitlePg;

    private string DefaultRefId() => _defaultRefId;

    private string FirstRefId() => _firstRefId;

    private string EvenRefId() => _evenRefId;

    public bool HasTitlePg => _hasTitlePg;

    private RunnerReferenceSet(string defaultRefId, string firstRefId, string evenRefId, bool hasTitlePg)
    {
        _defaultRefId = defaultRefId;
        _firstRefId = firstRefId;
        _evenRefId = evenRefId;
        _hasTitlePg = hasTitlePg;
    }

    /// <summary>
    /// RunnerType is matched by equality in guards. Any value other than Default, First or Even
    /// throws.
    /// </summary>
    public string GetId(RunnerType type) =>
        type switch
        {
            var t when t == RunnerType.Default => DefaultRefId(),
            var t when t == RunnerType.First => FirstRefId(),
            var t when t == RunnerType.Even => EvenRefId(),
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, "unhandled RunnerType"),
        };

    public static RunnerReferenceSet From(IReadOnlyXElement sectPr, XName referenceType)
    {
        // If one section has two references with the same w:type, ToDictionary throws.
        var headerFooterRefIds = sectPr.Elements(referenceType)
            .ToDictionary(r => r.Attribute(XNames.W.type).Value, r => r.Attribute(XNames.R.id).Value);

        // A type missing from the section gets the string default, null, rather than an exception.
        var defaultRefId = headerFooterRefIds.ValueOrDefault((string)RunnerType.Default);
        var firstRefId = headerFooterRefIds.ValueOrDefault((string)RunnerType.First);
        var evenRefId = headerFooterRefIds.ValueOrDefault((string)RunnerType.Even);
        // This flag decides later whether this section's First reference may be used at all.
        var titlePgExists = Conversions.CtOnOffToBool(sectPr.Element(XNames.W.titlePg));

        return new RunnerReferenceSet(defaultRefId, firstRefId, evenRefId, titlePgExists);
    }
}
