using Autofac;

namespace Lornetec.Sweeper.UI.Shell.Telemetry
{
    /// <summary>
    /// Registers the shell's telemetry sink. A platform module registered later may put its own
    /// sink in its place.
    /// </summary>
    internal sealed class ShellTelemetryModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ShellTelemetrySink>()
                .As<IShellTelemetrySink>()
                .SingleInstance();
        }
    }
}
