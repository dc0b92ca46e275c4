using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Docx.ChangeList.DeparturesTable;

/// <summary>
/// Formats a <see cref="CombinedDeparturesReviewAnnotation"/> as text: status and note joined as
/// <c>"Status — Note"</c>, or whichever half is present.
/// </summary>
public static class DepartureAnnotationFormatter
{
	/// <summary>The annotation body shown on the redline: <c>"Status — Note"</c>, or whichever half is present.</summary>
	public static string StatusAndNote(CombinedDeparturesReviewAnnotation annotation)
	{
		// Null and whitespace-only values both become empty, so a blank status does not produce a
		// dangling separator.
		var status = annotation.StatusLabel?.Trim() ?? string.Empty;
		var note = annotation.Note?.Trim() ?? string.Empty;

		if (status.Length > 0 && note.Length > 0)
		{
			return $"{status} — {note}";
		}

		// When both halves are empty this returns an empty string, never null.
		return status.Length > 0 ? status : note;
	}
}
