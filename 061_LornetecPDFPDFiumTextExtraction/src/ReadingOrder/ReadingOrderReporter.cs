using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard;
using log4net;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder
{
	/// <summary>
	/// Writes reports of the identified reading order.
	/// </summary>
	public class ReadingOrderReporter
	{
		/// <summary>
		/// Emitted when a report is specified.
		/// </summary>
		internal event EventHandler<ReadingOrderReportEventArgs>? ReadingOrderReportPrepared;

		private static readonly ILog _log = LogManager.GetLogger(typeof(ReadingOrderReporter));

		private readonly TextExtractionConfig _textExtractionConfig;
		private readonly List<string> _filesWritten;

		/// <summary>
		/// Initializes a new instance of the <see cref="ReadingOrderReporter"/> class.
		/// </summary>
		/// <param name="textExtractionConfig">The text Extraction Config.</param>
		public ReadingOrderReporter(TextExtractionConfig textExtractionConfig)
		{
			_textExtractionConfig = textExtractionConfig;
			_filesWritten = new List<string>();
		}

		/// <summary>Gets a list of files that have been written.</summary>
		public ReadOnlyCollection<string> FilesWritten => _filesWritten.AsReadOnly();

		/// <summary>
		/// Clears the history.
		/// </summary>
		public void ClearHistory()
		{
			_filesWritten.Clear();
		}

		/// <summary>
		/// Writes a report of the reading order to a file.
		/// </summary>
		/// <param name="reportId">The report identifier.</param>
		/// <param name="resultingIndices">The resulting indices.</param>
		/// <param name="bounds">The bounds.</param>
		public void Report(
			ReportId reportId,
			int[] resultingIndices,
			IReadOnlyList<ReadingOrderBound> bounds)
		{
			if (!_textExtractionConfig.WriteReadingOrderReportToFiles)
			{
				return;
			}

			// An empty order produces no file.
			if (resultingIndices.Length == 0)
			{
				return;
			}

			var basePath = GetBasePath();
			// A random suffix keeps reports for the same side and page from overwriting each
			// other.
			var file = GuidExtensions.Identifier(10);
			var filePath = Path.Combine(basePath, $"{ReadingOrderReporterCore.FileBeginning}-{reportId.Side}-{reportId.PageIndex}-{file}");

			using (var fileStream = File.Create(filePath))
			using (var sw = new StreamWriter(fileStream))
			{
				var json = ReadingOrderReporterCore.BuildReport(resultingIndices, bounds);

				// The event fires before the JSON is written, while the file is still open.
				if (_textExtractionConfig.IncludeReadingOrderReport)
				{
					ReadingOrderReportPrepared?.Invoke(this, new ReadingOrderReportEventArgs(json, reportId.PageIndex));
				}

				sw.Write(json);
			}

			// The path is recorded only after the stream has been disposed without throwing.
			_filesWritten.Add(filePath);
		}

		/// <summary>
		/// Runs the cleanup.
		/// </summary>
		public static void RunCleanup()
		{
			try
			{
				string basePath = GetBasePath();
				if (!Directory.Exists(basePath))
				{
					return;
				}

				foreach (var filePath in Directory.GetFiles(
					basePath,
					$"{ReadingOrderReporterCore.FileBeginning}*"))
				{
					File.Delete(filePath);
				}
			}
			catch (Exception ex)
			{
				_log.Warn($"Exception when running cleanup: {ex}");
			}
		}

		private static string GetBasePath()
		{
			// The folder is created if it is missing, so this call has a side effect even when it
			// is only used to read.
			string basePath = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				"Lornetec",
				"lornetec-compare");

			if (!Directory.Exists(basePath))
			{
				Directory.CreateDirectory(basePath);
			}

			return basePath;
		}

		/// <summary>
		/// Event args for report event.
		/// </summary>
		public class ReadingOrderReportEventArgs : EventArgs
		{
			/// <summary>Gets the txt.</summary>
			public string Txt { get; }

			/// <summary>Gets the index of the page.</summary>
			public int PageIndex { get; }

			/// <summary>
			/// Initializes a new instance of the <see cref="ReadingOrderReportEventArgs"/> class.
			/// </summary>
			/// <param name="txt">The text.</param>
			/// <param name="pageIndex">The index of the page.</param>
			public ReadingOrderReportEventArgs(string txt, int pageIndex)
			{
				Txt = txt;
				PageIndex = pageIndex;
			}
		}
	}

	/// <summary>
	/// Builds reports of the reading order.
	/// </summary>
	public static class ReadingOrderReporterCore
	{
		/// <summary>
		/// The file beginning when writing.
		/// </summary>
		public const string FileBeginning = "ReadingOrderReport";

		/// <summary>
		/// Builds the report.
		/// </summary>
		/// <param name="resultingIndices">The resulting indices.</param>
		/// <param name="bounds">The bounds.</param>
		/// <returns>A report.</returns>
		public static string BuildReport(int[] resultingIndices, IReadOnlyList<ReadingOrderBound> bounds)
		{
			List<ReadingReportEntry> report = new List<ReadingReportEntry>();

			for (var index = 0; index < resultingIndices.Length; index++)
			{
				var itemIndex = resultingIndices[index];
				// Each index must be a valid position in bounds; an out-of-range index throws.
				var readingOrderBound = bounds[itemIndex];

				report.Add(new ReadingReportEntry
				{
					Index = itemIndex,
					Rectangle = new SimpleRectangle
					{
						Bottom = readingOrderBound.Rectangle.Bottom,
						Left = readingOrderBound.Rectangle.Left,
						Right = readingOrderBound.Rectangle.Right,
						Top = readingOrderBound.Rectangle.Top,
					},
					Text = readingOrderBound.Text,
				});
			}

			// Serialized with default settings, so characters such as angle brackets in the text
			// are not escaped.
			var angleBracketHazardoursJson = Newtonsoft.Json.JsonConvert.SerializeObject(report);
			return angleBracketHazardoursJson;
		}
	}

	/// <summary>
	/// Report Entry.
	/// </summary>
	public class ReadingReportEntry
	{
		/// <summary>
		/// Gets or sets the index.
		/// </summary>
		public int Index { get; set; }

		/// <summary>
		/// Gets or sets the rectangle.
		/// </summary>
		public SimpleRectangle? Rectangle { get; set; }

		/// <summary>
		/// Gets or sets the text contents.
		/// </summary>
		public string? Text { get; set; }
	}

	/// <summary>
	/// A simple rectangle.
	/// </summary>
	public class SimpleRectangle
	{
		/// <summary>
		/// Gets or sets the left.
		/// </summary>
		public float Left { get; set; }

		/// <summary>
		/// Gets or sets the top.
		/// </summary>
		public float Top { get; set; }

		/// <summary>
		/// Gets or sets the right.
		/// </summary>
		public float Right { get; set; }

		/// <summary>
		/// Gets or sets the bottom.
		/// </summary>
		public float Bottom { get; set; }
	}
}
