using Lornetec.ThirdParty.License;
using log4net;
using pdftron;

namespace Lornetec.PDF.Tuner;

/// <summary>
/// Starts PDFNet with the Apryse licence from the repository, once per activator. A failure is not
/// remembered, so a later call asks the repository again.
/// </summary>
public sealed class TunerActivator : ITunerActivator
{
	private static readonly ILog Log = LogManager.GetLogger(typeof(TunerActivator));

	private readonly LicenseRepository m_licenseRepository;
	private readonly object m_lock = new();
	private bool m_activated;

	public TunerActivator(LicenseRepository licenseRepository)
	{
		m_licenseRepository = licenseRepository;
	}

	public void Activate()
	{
		lock (m_lock)
		{
			if (m_activated)
			{
				return;
			}

			PDFNet.Initialize(m_licenseRepository.GetApryseLicense());
			m_activated = true;
			Log.Info("PDFNet activated");
		}
	}
}
