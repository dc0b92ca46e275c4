namespace Lornetec.Platform.Email
{
	/// <summary>
	///     Outcome of an email export.
	///     `Composed` is the success sentinel.
	/// </summary>
	/// <param name="Success">Whether the export completed.</param>
	/// <param name="Error">Failure message when <paramref name="Success"/> is false; otherwise <c>null</c>.</param>
	public record EmailExportSummary(bool Success, string? Error)
	{
		/// <summary>Success sentinel: export/compose succeeded.</summary>
		public static readonly EmailExportSummary Composed = new(true, null);

		/// <summary>Failed export with its message.</summary>
		public static EmailExportSummary Failure(string error) => new(false, error);
	}
}
