/*
 * Registers the tuner types; the activator is registered as a singleton, so the PdfTuner and
 * SelectivePdfOcr instances it resolves share one.
 */
using Lornetec.Ioc;

namespace Lornetec.PDF.Tuner;

public class PdfTunerModule : BaseIocModule
{
	private readonly IReadOnlyCollection<BaseIocModule> m_dependencies = new List<BaseIocModule>
	{
	};

	public override IReadOnlyCollection<BaseIocModule> Dependencies => m_dependencies;

	public override void Register(IocContainer container)
	{
		container.RegisterSingleton<ITunerActivator, TunerActivator>();
		container.RegisterType<PdfTuner>();
		container.RegisterType<SelectivePdfOcr>();
	}
}
