/*
 * Relaunches the current executable with a --restart argument, starting it and exiting with code 0
 * only after the pre-exit cleanup steps have run.
 */
namespace Lornetec.CompareTool;

public static class ApplicationRestarter
{
    public static void Restart()
    {
        System.Diagnostics.ProcessStartInfo startInfo = new()
        {
            FileName       = System.Windows.Forms.Application.ExecutablePath,
            Arguments      = "--restart",
            UseShellExecute = false
        };

        BeforeProcessExit.RunThenExit(() =>
            {
                System.Diagnostics.Process.Start(startInfo);

                Environment.Exit(0);
            }
        );
    }
}
