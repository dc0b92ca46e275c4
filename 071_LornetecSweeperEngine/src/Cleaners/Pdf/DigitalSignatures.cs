using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lornetec.PDF.Qpdf;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf;

internal class DigitalSignatures : IStep
{
    public void Scan(
        IDispatchingCleaner cleaner,
        Policies.Config config,
        QPdfDoc doc,
        FileScanBuilder report)
    {
        var signatures = GetSignatures(doc).ToList();

        // One IsSignedPdf issue is added per document, followed by one entry per signature field.
        if (signatures.Any())
            report.Add(new Issue.IsSignedPdf());

        foreach (var ds in signatures)
            report.Add(ds);
    }

    public void Clean(
        IDispatchingCleaner cleaner,
        Policies.Config config,
        QPdfDoc doc,
        FileCleaningBuilder report)
    {
        // Refuses to clean any signed file. Cleaning would rewrite the bytes a signature covers.
        if (GetSignatures(doc).Any())
            throw new InvalidOperationException("Cleaning not supported for signed documents");
    }

    public static bool DocumentIsSigned(QPdfDoc doc)
    {
        return GetSignatures(doc).Any();
    }

    public static bool IsSignatureField(QPdfDict dict)
    {
        return dict.TryGetValue("/FT", out QPdfName ft)
            && string.Equals(ft.Value, "/Sig", StringComparison.Ordinal);
    }

    /// <summary>
    /// Only top-level /Fields entries that are dictionaries are inspected. Kids of field
    /// hierarchies are not visited, and a missing AcroForm or /Fields yields nothing.
    /// </summary>
    private static IEnumerable<MetadataEntry> GetSignatures(QPdfDoc doc)
    {
        if (
            doc.Root.TryGetValue("/AcroForm", out QPdfDict acroForm)
            && acroForm.TryGetValue("/Fields", out QPdfArray fields)
        )
        {
            foreach (var field in fields.Items.OfType<QPdfDict>())
            {
                if (TryGetDigitalSignature(field, out var signature))
                    yield return new MetadataEntry.DigitalSignature(signature);
            }
        }
    }

    private static bool TryGetDigitalSignature(
        QPdfDict d,
        [NotNullWhen(true)] out string? summary
    )
    {
        // Only fields whose /FT is the name /Sig count, compared ordinally with its leading slash.
        if (!IsSignatureField(d))
        {
            summary = null;
            return false;
        }

        // An unsigned signature field with no /V dictionary still counts as a signature and is
        // reported with a placeholder.
        if (d.TryGetValue("/V", out QPdfDict v))
            summary = GetSignatureSummary(v);
        else
            summary = "<Signature>";

        return true;
    }

    private static string GetSignatureSummary(QPdfDict v)
    {
        List<string> bits = [];

        if (v.TryGetValue("/Name", out QPdfString name))
            bits.Add($"Name: {name.Value}");

        if (v.TryGetValue("/M", out QPdfString m))
            bits.Add($"Date: {m.Value}");

        if (v.TryGetValue("/Filter", out QPdfName filter))
            bits.Add($"{filter.Value}");

        // Summary parts present are joined with "; ". A /V carrying none of them gives an empty
        // string.
        return string.Join("; ", bits);
    }
}
