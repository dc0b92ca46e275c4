/*
 * Finds text runs on slides whose explicit font size is at or below a threshold and reports them
 * or removes them. Scan always uses a fixed threshold of 6 points. Clean asks the policy for its
 * action on the SmallText kind, and a positive number in a StringReplace value replaces that
 * threshold. Each matching run then gets its own policy action. Runs with blank text or no font
 * size on their own run properties are never considered.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Drawing;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx;

internal sealed class SmallText : IStep
{
    public void Scan(PresentationDocument doc, FileScanBuilder report)
    {
        foreach (var run in GetRuns(doc))
        {
            if (!HasText(run) || !TryGetFontSize(run, out var points) || points > 6)
            {
                continue;
            }

            report.Add(new MetadataEntry.SmallText(GetTextValue(run)));
        }
    }

    public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
    {
        // If the policy gives StringReplace "8.5" for the whole kind, runs up to 8.5 pt qualify.
        // "abc" or "0" falls back to 6.
        var threshold = GetThreshold(policy.GetAction(report.Path, MetadataKind.SmallText));
        foreach (var run in GetRuns(doc).ToList())
        {
            if (!HasText(run) || !TryGetFontSize(run, out var points) || points > threshold)
            {
                continue;
            }

            var meta = new MetadataEntry.SmallText(GetTextValue(run));
            var action = policy.GetAction(report.Path, meta);

            switch (action)
            {
                case CleaningAction.Preserve:
                    break;

                case CleaningAction.Remove:
                case CleaningAction.StringReplace:
                    run.Remove();
                    break;

                default:
                    throw new InvalidOperationException($"Unexpected action for small text: {action.GetType().Name}");
            }

            report.Add(meta, action);
        }
    }

    private static IEnumerable<Run> GetRuns(PresentationDocument doc)
    {
        var presentationPart = doc.PresentationPart;
        return presentationPart?.SlideParts.SelectMany(
                   part => part.Slide?.Descendants<Run>() ?? Enumerable.Empty<Run>())
               ?? Enumerable.Empty<Run>();
    }

    private static bool HasText(Run run) =>
        run.Text is not null && !string.IsNullOrWhiteSpace(run.Text.Text);

    /// <summary>
    /// The stored size is in hundredths of a point, so 600 becomes 6.0. A zero size counts as no
    /// size.
    /// </summary>
    private static bool TryGetFontSize(Run run, out double points)
    {
        points = 0;
        var size = run.RunProperties?.FontSize?.Value;

        if (!size.HasValue)
        {
            return false;
        }

        points = size.Value / 100d;
        return points > 0;
    }

    private static string? GetTextValue(Run run) =>
        run.Text?.Text;

    /// <summary>
    /// The value is parsed with the invariant culture, so "8.5" works in every locale.
    /// </summary>
    private static double GetThreshold(CleaningAction action)
    {
        if (action is CleaningAction.StringReplace replace
            && double.TryParse(replace.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value)
            && value > 0)
        {
            return value;
        }

        return 6d;
    }
}
