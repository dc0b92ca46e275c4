using System;
using System.Windows;
using Lornetec.CompareTool.CustomControls;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Velopack;

namespace Lornetec.CompareTool.SettingsUi.ChannelSwitchSettings;

/// <summary>
/// Provides a modal-like window for switching update channels with context-specific behavior.
/// </summary>
public class ChannelSwitchModalService
{
	private readonly IWindowConfigurationProvider _windowConfigurationProvider;
	private readonly IDialogService _dialogService;
	private readonly IChannelManager _channelManager;
	private readonly IDispatcherWrapper _dispatcherWrapper;
	private ChannelSwitchWindow? _window;


	/// <summary>
	/// Holds the services handed to each new view model; only one window is tracked at a time.
	/// </summary>
	public ChannelSwitchModalService(IWindowConfigurationProvider windowConfigurationProvider,
		IDialogService dialogService, IChannelManager channelManager, IDispatcherWrapper dispatcherWrapper)
	{
		_windowConfigurationProvider = windowConfigurationProvider;
		_dialogService = dialogService;
		_channelManager = channelManager;
		_dispatcherWrapper = dispatcherWrapper;
	}

	/// <summary>
	/// Shows the window.
	/// Repeat calls to this method while the window is open will bring the window into focus.
	/// </summary>
	public void Show()
	{
		// All window work runs through the dispatcher wrapper, so Show may be called from any
		// thread.
		_dispatcherWrapper.Run(() =>
		{
			// If not null and visible, bring to front and return
			if (_window is { IsVisible: true })
			{
				_window.Activate();
				return;
			}

			var viewModel = new ChannelSwitchViewModel(_windowConfigurationProvider, _dialogService, _channelManager,
				_dispatcherWrapper);
			_window = new ChannelSwitchWindow()
			{
				DataContext = viewModel,
				WindowStartupLocation = WindowStartupLocation.CenterScreen,
			};
			// The Closed handler clears the reference, so the next Show builds a new window and
			// view model.
			_window.Closed += ClosedHandler;
			_window.Show();
		});
	}

	private void ClosedHandler(object? s, EventArgs a)
	{
		_window = null;
	}
}
