/*
 * Bundles the two files of a comparison, left and right, with their input sources and the launch
 * settings, and resolves the redline author once when it is constructed. Most values, such as Id,
 * OutputType, OcrOption and RedlineProfile, are not stored here but read from Settings on each
 * access. WordTrackChangesOutputFilePath is the only public member that can be set after
 * construction.
 */
using Lornetec.Dms.InputFile;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;
using System.Reflection;
using System.Threading;

namespace Lornetec.CompareRunner
{
	public record ComparisonLaunchContext
	{
		private static readonly ILog _log =
			 log4net.LogManager.GetLogger(
				 System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private readonly ICompareFile _left;
		private readonly IInputFile _leftInput;
		private readonly ICompareFile _right;
		private readonly IInputFile _rightInput;
		private readonly string _redlineAuthor;
		private readonly ComparisonLaunchSettings _settings;
		private string _WordTrackChangesOutputFilePath;
		private readonly CancellationToken _cancellationToken;

		public ComparisonLaunchContext(
			 ICompareFile left,
			 IInputFile leftInput,
			 ICompareFile right,
			 IInputFile rightInput,
			 ComparisonLaunchSettings settings)
		{
			Left = left;
			_leftInput = leftInput;
			Right = right;
			_rightInput = rightInput;
			Settings = settings;
			// This call must stay after the assignments of Settings and Right, because
			// DetermineRedlineAuthor reads OutputType, RedlineProfile and Right.Metadata through
			// them. The result is stored, so a with-expression that replaces Settings or Right
			// keeps the author worked out earlier.
			_redlineAuthor = DetermineRedlineAuthor(settings.RedlineAuthor);
		}

		/// <summary>
		/// An explicit author wins; otherwise only non-Lornetec outputs fall back to the profile's
		/// default option, and any other case yields null.
		/// </summary>
		string DetermineRedlineAuthor(string authorFromUi)
		{
			if (!authorFromUi.IsNullOrEmpty())
			{
				return authorFromUi;
			}

			// Example: an empty UI author with a non-Lornetec output and the LastModified option
			// returns Right's LastAuthor metadata, or an empty string when that key is absent.
			// With Lornetec output, the same input gives null. An option not listed in the switch
			// also falls through to null.
			if (OutputType != ComparisonOutput.Lornetec)
			{
				switch (RedlineProfile.DefaultAuthorOption)
				{
					case RedlineDefaultAuthorOptions.Custom:
						return RedlineProfile.DefaultAuthorCustomOptionValue;
					case RedlineDefaultAuthorOptions.LastModified:
						return Right.Metadata.GetValueOrDefault(Messages.MetadataKey.LastAuthor, "");
					case RedlineDefaultAuthorOptions.DocumentAuthor:
						return Right.Metadata.GetValueOrDefault(Messages.MetadataKey.Author, "");
				}
			}

			return null;
		}

		public ComparisonId Id => Settings.Id;

		public ICompareFile Left
		{
			get => _left;
			init => _left = value;
		}

		public IInputFile LeftInput => _leftInput;

		public ICompareFile Right
		{
			get => _right;
			init => _right = value;
		}

		public IInputFile RightInput => _rightInput;

		public CompareSelectorSessionId CompareSelectorSessionId => Settings.CompareSelectorSessionId;

		public ComparisonOutput OutputType => Settings.OutputType;

		public OcrUiOption OcrOption => Settings.OcrOption;

		public string RedlineAuthor => _redlineAuthor;

		public ComparisonLaunchSettings Settings
		{
			get => _settings;
			init => _settings = value;
		}

		public RedlineProfile RedlineProfile => Settings.RedlineProfile;

		public string WordTrackChangesOutputFilePath
		{
			get => _WordTrackChangesOutputFilePath;
			set => _WordTrackChangesOutputFilePath = value;
		}

		public CancellationToken CancellationToken => _cancellationToken;
	}
}
