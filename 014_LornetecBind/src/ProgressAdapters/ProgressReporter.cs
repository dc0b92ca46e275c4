using Lornetec.Docx.Layout.Engine;

namespace ProgressAdapters;

/// <summary>
/// Maps layout progress onto a single fraction: laying out fills up to 0.8, rendering the rest.
/// </summary>
internal sealed class ProgressReporter : IProgress<LayoutProgress>
{
    private readonly Action<double> _report;

    public ProgressReporter(Action<double> report)
    {
        _report = report;
    }

    public void Report(LayoutProgress value)
    {
        double fraction = value.Stage switch
        {
            LayoutStage.Loading => 0d,
            // Total unknown while laying out: approach 0.8 without reaching it.
            LayoutStage.LayingOut => value.TotalPages.HasValue
                ? 0.8
                : 0.1 + 0.7 * value.PagesLaidOut / (value.PagesLaidOut + 4d),
            _ => 0.8 + 0.2 * value.PagesRendered / Math.Max(1, value.TotalPages ?? value.PagesRendered),
        };
        _report(fraction);
    }
}
