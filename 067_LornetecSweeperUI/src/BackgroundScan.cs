using System.Globalization;
using Autofac.Features.OwnedInstances;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Types.Extensions;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.UI;

/// <summary>
/// Scans a document off the calling thread with an engine that lives only for that scan.
/// </summary>
internal static class BackgroundScan
{
	/// <summary>
	/// Runs the engine's scan on the thread pool. The engine is created through <see cref="Owned{T}"/>
	/// and disposed with the content stream when the scan ends. Without passwords the null resolver
	/// is used, so the engine always receives a resolver.
	/// </summary>
	public static Task<ScanReport> Run(
		Func<Owned<ISweeperEngine>> engineFactory,
		string path,
		Func<Stream> openContent,
		PasswordResolverDto? passwords = null)
	{
		var resolver = passwords == null
			? NullPasswordResolver.Instance
			: passwords.ToPasswordResolver();
		var config = new Engine.Policies.Config(DefaultPolicy.Remove, resolver, CultureInfo.CurrentCulture, TimeZoneInfo.Local);

		return Task.Run(() =>
		{
			using var engine = engineFactory();
			using var content = openContent();
			return engine.Value.Scan(config, (FilePath)path, content);
		});
	}
}
