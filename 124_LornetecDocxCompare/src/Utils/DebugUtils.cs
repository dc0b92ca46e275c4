/*
 * Debugging helpers that open a docx file to dump its main part as formatted XML, accept its
 * tracked revisions in place, or list Open XML validation errors. The slice helpers use a
 * character index in the search string directly as an offset into the atom array.
 */
using Lornetec.Docx.Processor;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;

namespace Lornetec.Docx.Compare.Utils;

#pragma warning disable CA1416
public static class DebugUtils
{
	public static void SaveMainDocumentPartToTxt(string file)
	{
		using var document = Format.DocxDocument.Open(file);
		// Writes next to the input, replacing the file's extension with "-doc.txt" in the path, so a path
		// without an extension gets "-doc.txt" appended.
		System.IO.File.WriteAllText(System.IO.Path.ChangeExtension(file, null) + "-doc.txt", document.MainDocxPart.XRoot.ToFormattedXml());
	}

	public static void AcceptRevisions(string file)
	{
		using var document = Format.DocxDocument.Open(file);
		InPlaceRevisionAcceptor.AcceptRevisionsInPlace(document, preserveAcceptedComments: false);
	}
	
	public static IEnumerable<(string description, string partUri)> Validate(string filePath)
	{
		using var stream = System.IO.File.OpenRead(filePath);
		using var document = WordprocessingDocument.Open(stream, false);
		var validator = new OpenXmlValidator();
		// ToList forces validation before the document and stream are disposed at method exit; a
		// lazy sequence would be enumerated too late.
		return validator.Validate(document).Select(e => (e.Description, e.Path?.XPath)).ToList();
	}

	internal static Diff.Atom.Atom[] AtomSlice(string target, string searchString, Diff.Atom.Atom[] atoms, int length = 100)
	{
		var index = searchString.IndexOf(target, StringComparison.CurrentCulture);
		return index != -1 ? atoms.Skip(index).Take(length).ToArray() : Array.Empty<Diff.Atom.Atom>();
	}
	
	internal static Diff.Atom.Atom[] AtomSlice(string target1, string target2, string searchString, Diff.Atom.Atom[] atoms, int length = 100)
	{
		var index1 = searchString.IndexOf(target1, StringComparison.CurrentCulture);
		// The second index is relative to the first match, so the offsets add: in "abcXdefY", "X"
		// gives 3 and "Y" gives 4, for atom offset 7.
		var index2 = string.Concat(searchString.Skip(index1)).IndexOf(target2, StringComparison.CurrentCulture);
		return index1 != -1 && index2 != -1 ? atoms.Skip(index1 + index2).Take(length).ToArray() : Array.Empty<Diff.Atom.Atom>();
	}
}
