/*
 * Disposable settings view model that exposes its WinForms Form and offers initialize, redraw and
 * host-moved notifications.
 */
using System;
using System.Windows.Forms;

namespace Lornetec.CompareTool.SettingsUi
{
	public interface IWebHostedSettingsViewModel : IDisposable
	{
		Form Form { get; }

		void Initialize();

		void ForceRedraw();

		void NotifyHostMoved();
	}
}
