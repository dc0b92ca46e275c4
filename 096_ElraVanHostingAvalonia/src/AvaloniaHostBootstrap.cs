using Avalonia;
using Avalonia.Controls;
using Lornetec.Utilities.NetFramework.Windows;

namespace ElraVan.Hosting.Avalonia;

/// <summary>
/// Host-side bootstrap for the Avalonia Win32 island path. Configures the standard Avalonia
/// desktop lifetime, forces the non-composed rendering pipeline,
/// and runs <see cref="AppBuilder.SetupWithoutStarting"/> so components initialize before the host spins up
/// its own message loop.
/// </summary>
public static class AvaloniaHostBootstrap
{
	/// <summary>
	/// Configures and registers an Avalonia application without starting its main loop.
	/// </summary>
	/// <typeparam name="TApp">Concrete Avalonia <see cref="Application"/> type.</typeparam>
	/// <param name="log">Optional logger for high-level boot events.</param>
	public static void Setup<TApp>(Action<string>? log = null)
		where TApp : Application, new()
	{
		if (log is not null)
		{
			// Logged before and after setup so a change in process DPI awareness caused by
			// Avalonia's platform initialization shows up by comparing the two lines.
			log("DPI before AppBuilder: " + Win32Windows.DescribeDpiAwareness());
		}

		AppBuilder builder = AppBuilder.Configure<TApp>()
			.UsePlatformDetect()
			.With(new Win32PlatformOptions
			{
				// Matches the rendering pipeline used by the surviving cslist preview setup.
				// Composition / ANGLE modes stay disabled because GPU
				// paths race modal dialogs in the host process.
				CompositionMode =
				[
					Win32CompositionMode.RedirectionSurface
				]
			})
			.WithInterFont()
			.LogToTrace();
		builder.SetupWithoutStarting();

		if (log is not null)
		{
			// Setup does not start a message loop; the host process must already pump messages or
			// Avalonia's dispatcher never runs.
			log("DPI after SetupWithoutStarting: " + Win32Windows.DescribeDpiAwareness());
		}
	}
}
