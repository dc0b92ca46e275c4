using Lornetec.CompareTool.BackgroundWorker.FileProcessing;
using Xunit;

namespace Lornetec.Desktop.Tests;

/// <summary>
/// The old/new pair the desktop builds from switches on its command line or the pipe.
/// </summary>
public class LauncherParamsTests
{
    [Fact]
    public void Double_dash_old_and_new_switches_give_the_pair_in_order()
    {
        var launch = new ComparisonLauncherParamsBuilder().FromArgs(["--old", "/docs/a.docx", "--new", "/docs/b.docx"]);

        Assert.Equal(["/docs/a.docx", "/docs/b.docx"], launch.ResourceIdentifiers);
    }
}
