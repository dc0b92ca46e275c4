/*
 * Represents one selectable output file with its icon and label. Each change to its checked state
 * raises a property change and sends a message through the default weak-reference messenger.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.WPF;
using ImageSource = System.Windows.Media.ImageSource;

namespace Lornetec.CompareTool.SettingsUi.QuickCompareSettings;

public class QuickCompareOutputFilesChangedMessage;

public class QuickCompareOutputFiles : ObservableRecipient
{
	private bool _isChecked;

	public QuickCompareOutputFiles(CompareFileType fileType, ImageSource icon, string textBlockContent, bool isChecked = false)
	{
		FileType = fileType;
		Icon = icon;
		TextBlockContent = textBlockContent;
		// Setting the field directly means the initial state raises no notification or message.
		_isChecked = isChecked;
	}

	public ICommand ClickedCmd => new SafeCommand(_ => IsChecked = !IsChecked, _ => true);
	public CompareFileType FileType { get; }
	public ImageSource Icon { get; }

	public bool IsChecked
	{
		get => _isChecked;
		set
		{
			// Assigning the current value returns early, so no message is sent.
			if (value == _isChecked) return;
			_isChecked = value;
			OnPropertyChanged(nameof(IsChecked));
			WeakReferenceMessenger.Default.Send(new QuickCompareOutputFilesChangedMessage());
		}
	}

	public string TextBlockContent { get; }
}
