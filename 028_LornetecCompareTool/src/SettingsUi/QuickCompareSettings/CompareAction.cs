/*
 * Wraps a CompareDescriptor built from a settings string. A bare comparison-output name gets the
 * default exporter. Any other text goes through the full descriptor parser, and null input or a
 * failed parse yields null.
 */
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.Dms;

namespace Lornetec.CompareTool.SettingsUi.QuickCompareSettings;

public record CompareAction(
    CompareDescriptor Descriptor = null)
{
    public static CompareAction FromDescriptorString(string? descriptor)
    {
        if (descriptor == null)
        {
            return null;
        }

        // The match ignores case. The name is rebuilt into "output:exporter" form so it takes the
        // same parse path as a full descriptor.
        if (Enum.TryParse<ComparisonOutputDto>(descriptor, true, out var comparisonOutput))
        {
            return
                new CompareAction(CompareDescriptor.Parse($"{comparisonOutput}:{default(ExporterId)}"));
        }
        
        var compareDescriptor = CompareDescriptor.Parse(descriptor);
        return compareDescriptor == null ? null : new CompareAction(compareDescriptor);
    }
}
