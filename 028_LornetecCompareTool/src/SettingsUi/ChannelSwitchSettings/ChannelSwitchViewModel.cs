using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.Updater;
using Lornetec.Culture;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Velopack;
using log4net;
using SemanticVersion = Velopack.SemanticVersion;

namespace Lornetec.CompareTool.SettingsUi.ChannelSwitchSettings;

/// <summary>
/// ViewModel for the Channel Switch Window, which allows users to view and switch between different update channels.
/// </summary>
public class ChannelSwitchViewModel : LornetecViewModelBase
{
	private static readonly ILog log = LogManager.GetLogger(typeof(ChannelSwitchViewModel));
	private readonly IChannelManager _channelManager;
	private readonly IDispatcherWrapper _dispatcherWrapper;
	private readonly IDialogService _dialogService;
	private ReleaseChannel? _currentChannel;
	private SemanticVersion? _currentVersion;
	private readonly ObservableCollection<ReleaseChannelDictionaryItem> _releaseChannels;
	private bool _isLoading;
	private bool _isChannelActionInProgress;


	public ChannelSwitchViewModel(
		IWindowConfigurationProvider windowConfigurationProvider,
		IDialogService dialogService,
		IChannelManager channelManager,
		IDispatcherWrapper dispatcherWrapper)
		: base(windowConfigurationProvider)
	{
		_releaseChannels = new ObservableCollection<ReleaseChannelDictionaryItem>();
		_channelManager = channelManager;
		_dispatcherWrapper = dispatcherWrapper;
		_dialogService = dialogService;
		// Loading starts in the background at construction; properties are set off the UI thread
		// and the collection is filled later through the dispatcher.
		Task.Run(UpdateVersionInfo);
	}

	public ObservableCollection<ReleaseChannelDictionaryItem> ReleaseChannels => _releaseChannels;
	public bool IsLoading
	{
		get => _isLoading;
		set => SetProperty(ref _isLoading, value);
	}

	public bool IsChannelActionInProgress
	{
		get => _isChannelActionInProgress;
		set => SetProperty(ref _isChannelActionInProgress, value);
	}

	/// <summary>
	/// Each read creates a new command instance; concurrent runs are blocked by
	/// IsChannelActionInProgress and not by CanExecute.
	/// </summary>
	public IRelayCommand<ReleaseChannelDictionaryItem> SwitchChannelCommand => new RelayCommand<ReleaseChannelDictionaryItem>(SwitchChannel);
	public IRelayCommand<ReleaseChannelDictionaryItem> UpdateChannelCommand => new RelayCommand<ReleaseChannelDictionaryItem>(UpdateChannel);
	public ReleaseChannel? CurrentChannel
	{
		get => _currentChannel;
		set
		{
			if (value == _currentChannel) return;
			_currentChannel = value;
			OnPropertyChanged();
			OnPropertyChanged(nameof(CurrentStateDisplay));
		}
	}

	public SemanticVersion? CurrentVersion
	{
		get => _currentVersion;
		set
		{
			if (Equals(value, _currentVersion)) return;
			_currentVersion = value;
			OnPropertyChanged();
			OnPropertyChanged(nameof(CurrentStateDisplay));
		}
	}

	public string CurrentStateDisplay
	{
		get
		{
			if (CurrentChannel == null || CurrentVersion == null)
			{
				return Lornetec.Culture.Messages.SwitchChannel_UnknownChannel;
			}

			// The cast is safe because of the null check above; a channel missing from the
			// dictionary throws KeyNotFoundException.
			var channel = UpdaterHelper.UserFriendlyNameDictionary[(ReleaseChannel)CurrentChannel!];
			var version = CurrentVersion!.ToNormalizedString();
			return $"{Lornetec.Culture.Messages.SwitchChannel_Current_Label}: {channel} {version}";
		}
	}


	// gets all the versions for each release channel
	private async Task UpdateVersionInfo()
	{
		IsLoading = true;
		try
		{
			IDictionary<ReleaseChannel, List<SemanticVersion>> dictionary = await _channelManager.GetLatestVersionsDictionaryForEachChannelAsync();

			// Flattens to one row per channel and version. Channels are sorted by name,
			// descending, and versions within a channel from newest to oldest.
			var list = dictionary
				.SelectMany(pair => pair.Value.Select(v => new ReleaseChannelDictionaryItem(pair.Key, v)))
				.OrderByDescending(item => item.Channel.ToString())
				.ThenByDescending(item => item.Version)
				.ToList();

			// set current channel based on settings
			CurrentChannel = _channelManager.GetCurrentChannel();
			CurrentVersion = _channelManager.CurrentVersion();
			foreach (var item in list)
			{
				// Only rows on the current channel get an action. For example, if the current
				// version is 2.1.0, a 2.2.0 row shows Update, 2.0.0 shows Downgrade and 2.1.0
				// shows none.
				item.IsCurrentChannel = item.Channel == CurrentChannel;
				
				if (item.IsCurrentChannel && CurrentVersion != null)
				{
					// if the version is greater than the current version, set action to update for this item
					if (item.Version > CurrentVersion)
					{
						item.ActionText = Shared.Update;
					}
					// if the version is less than the current version, set action to downgrade for this item
					else if (item.Version < CurrentVersion)
					{
						item.ActionText = Shared.Downgrade;
					}
					else
					{
						item.ActionText = string.Empty;
					}

				}
				else
				{
					item.ActionText = string.Empty;
				}
			}
			// Update joined collection AFTER finished processing, so viewmodel updates always contain proper version/channel data
			_dispatcherWrapper.Run(() =>
			{
				ReleaseChannels.Clear();
				foreach (var item in list)
				{
					ReleaseChannels.Add(item);
				}
			});
		}
		catch (Exception ex)
		{
			// Any load failure, including one from the dispatcher run, is shown as an error
			// dialog; IsLoading is still reset in the finally block.
			_dialogService.Error(ex.Message);
		}
		finally
		{
			IsLoading = false;
		}
	}

	private void SwitchChannel(ReleaseChannelDictionaryItem? channel)
	{
		// Checks the in-progress flag, which is set before the task starts, so a second rapid
		// click is ignored.
		if (channel == null || IsChannelActionInProgress) return;

		async Task RunSwitchChannelTask(ReleaseChannelDictionaryItem channel)
		{
			try
			{
				IsChannelActionInProgress = true;
				channel.IsActionInProgress = true;
				// Switching to the channel already in use is refused; the user is directed to the
				// update action instead.
				if (channel.Channel == _channelManager.GetCurrentChannel())
				{
					// only allow acceptance of update, since we are already at this channel
					_dialogService.Info(Lornetec.Culture.Messages.SwitchChannel_UseUpdateFunc);
					return;
				}
				else
				{
					bool? shouldDowngrade = _dialogService.AskYesNoQuestion(Lornetec.Culture.Messages.SwitchChannel_DowngradeWarning);
					if (shouldDowngrade == true)
					{
						// On success the updater is expected to restart the application.
						await _channelManager.SwitchChannel(channel.Channel);
						// Application restart will occur on updater restart
						return;
					}
				}
			}
			catch (Exception ex)
			{
				// Switch failures are only logged, with no dialog shown.
				log.Error(ex);
			}
			finally
			{
				channel.IsActionInProgress = false;
				IsChannelActionInProgress = false;
			}
		}
		IsChannelActionInProgress = true;
		_ = Task.Run(() => RunSwitchChannelTask(channel));
	}

	private void UpdateChannel(ReleaseChannelDictionaryItem? channel)
	{
		if (channel == null || IsChannelActionInProgress) return;

		async Task RunUpdateChannelTask(ReleaseChannelDictionaryItem channel)
		{
			try
			{
				IsChannelActionInProgress = true;
				channel.IsActionInProgress = true;

				// Calls SwitchChannel with the row's channel; no confirmation is asked here.
				await _channelManager.SwitchChannel(channel.Channel);
			}
			catch (Exception ex)
			{
				log.Error(ex);
				_dialogService.Error(ex.Message);
			}
			finally
			{
				channel.IsActionInProgress = false;
				// Failures are logged and shown above; here only the flags are reset.
				IsChannelActionInProgress = false;
			}
		}
		IsChannelActionInProgress = true;
		_ = Task.Run(() => RunUpdateChannelTask(channel));
	}
}
