/*
 * Holds the immutable options chosen for launching one comparison, from output type and OCR choice
 * to the redline author typed in the UI. Every constructor call creates a fresh ComparisonId,
 * while with-expressions copy the existing one, so CloneForNewComparison reuses all settings under
 * a new Id. Default builds the baseline set with a new session id, and Deconstruct returns the ten
 * constructor values without the Id.
 */
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.CompareRunner
{
	public record ComparisonLaunchSettings
	{
		private readonly CompareSelectorSessionId _compareSelectorSessionId;
		private readonly RedlineProfile _redlineProfile;
		private readonly ComparisonOutput _outputType;
		private readonly bool _compareFootnoteNumbering;
		private readonly bool _suppressCellRevisionMarkers;
		private readonly OcrUiOption _ocrOption;
		/// <summary>
		/// This is the raw value from the caller. ComparisonLaunchContext replaces a null or empty
		/// value with a fallback based on the profile.
		/// </summary>
		private readonly string _redlineAuthor;
		private readonly bool _hideChanges;
		private readonly bool _bulkCompare;
		private readonly Dms.ExporterId _nextActionId;
		/// <summary>
		/// The Id is not a constructor parameter but is created per instance. As a record field it
		/// takes part in equality, so equality also compares the Ids of settings built from
		/// identical arguments.
		/// </summary>
		private readonly ComparisonId _id;

		public ComparisonLaunchSettings(
			 CompareSelectorSessionId CompareSelectorSessionId,
			 RedlineProfile RedlineProfile,
			 ComparisonOutput OutputType = ComparisonOutput.Lornetec,
			 bool CompareFootnoteNumbering = false,
			 bool SuppressCellRevisionMarkers = false,
			 OcrUiOption OcrOption = OcrUiOption.No,
			 string RedlineAuthor = null,
			 bool HideChanges = false,
			 bool BulkCompare = false,
			 Dms.ExporterId NextActionId = default)
		{
			_compareSelectorSessionId = CompareSelectorSessionId;
			_redlineProfile = RedlineProfile;
			_outputType = OutputType;
			_compareFootnoteNumbering = CompareFootnoteNumbering;
			_suppressCellRevisionMarkers = SuppressCellRevisionMarkers;
			_ocrOption = OcrOption;
			_redlineAuthor = RedlineAuthor;
			_hideChanges = HideChanges;
			_bulkCompare = BulkCompare;
			_nextActionId = NextActionId;
			// This runs only on construction. A with-expression copies fields without calling this
			// constructor, so the copy keeps the source's Id.
			_id = ComparisonId.Create();
		}

		public CompareSelectorSessionId CompareSelectorSessionId
		{
			 get => _compareSelectorSessionId;
			 init => _compareSelectorSessionId = value;
		}

		public RedlineProfile RedlineProfile
		{
			 get => _redlineProfile;
			 init => _redlineProfile = value;
		}

		public ComparisonOutput OutputType
		{
			 get => _outputType;
			 init => _outputType = value;
		}

		public bool CompareFootnoteNumbering
		{
			 get => _compareFootnoteNumbering;
			 init => _compareFootnoteNumbering = value;
		}

		public bool SuppressCellRevisionMarkers
		{
			 get => _suppressCellRevisionMarkers;
			 init => _suppressCellRevisionMarkers = value;
		}

		public OcrUiOption OcrOption
		{
			 get => _ocrOption;
			 init => _ocrOption = value;
		}

		public string RedlineAuthor
		{
			 get => _redlineAuthor;
			 init => _redlineAuthor = value;
		}

		public bool HideChanges
		{
			 get => _hideChanges;
			 init => _hideChanges = value;
		}

		public bool BulkCompare
		{
			 get => _bulkCompare;
			 init => _bulkCompare = value;
		}
		public Dms.ExporterId NextActionId
		{
			 get => _nextActionId;
			 init => _nextActionId = value;
		}

		public ComparisonId Id
		{
			 get => _id;
			 init => _id = value;
		}

		public ComparisonLaunchSettings CloneForNewComparison()
		{
			// Copies every other value, including the same RedlineProfile reference, and replaces
			// only the Id.
			return this with { Id = ComparisonId.Create() };
		}

		public static ComparisonLaunchSettings Default()
		{
			// Each call creates a new session id and a new RedlineProfile, so two defaults share
			// neither.
			return new ComparisonLaunchSettings(
				CompareSelectorSessionId: CompareSelectorSessionId.Create(),
				RedlineProfile: new RedlineProfile(),
				OutputType: ComparisonOutput.Lornetec,
				CompareFootnoteNumbering: false,
				SuppressCellRevisionMarkers: false,
				OcrOption: OcrUiOption.No,
				RedlineAuthor: null,
				HideChanges: false,
				BulkCompare: false,
				NextActionId: default
			);
		}

		/// <summary>
		/// Omits Id, so passing these values back to the constructor gives the same options under a
		/// newly created Id.
		/// </summary>
		public void Deconstruct(
			 out CompareSelectorSessionId CompareSelectorSessionId,
			 out RedlineProfile RedlineProfile,
			 out ComparisonOutput OutputType,
			 out bool CompareFootnoteNumbering,
			 out bool SuppressCellRevisionMarkers,
			 out OcrUiOption OcrOption,
			 out string RedlineAuthor,
			 out bool HideChanges,
			 out bool BulkCompare,
			 out Dms.ExporterId NextActionId)
		{
			CompareSelectorSessionId = this.CompareSelectorSessionId;
			RedlineProfile = this.RedlineProfile;
			OutputType = this.OutputType;
			CompareFootnoteNumbering = this.CompareFootnoteNumbering;
			SuppressCellRevisionMarkers = this.SuppressCellRevisionMarkers;
			OcrOption = this.OcrOption;
			RedlineAuthor = this.RedlineAuthor;
			HideChanges = this.HideChanges;
			BulkCompare = this.BulkCompare;
			NextActionId = this.NextActionId;
		}
	}
}
