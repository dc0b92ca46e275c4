using System;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Docx.ChangeList;
using Lornetec.Docx.ChangeList.Json.DTO;
using Lornetec.Docx.ChangeList.Layout;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Model;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Word.Tests;

/// <summary>
/// Shared setup of the change-list tests: a fresh temp folder per test (deleted afterwards), tracked .docx files
/// written into it, and the change list built from them without a rendered layout.
/// </summary>
public abstract class ChangeListTestBase : IDisposable
{
    protected ChangeListTestBase(string folderPrefix)
    {
        this.Folder = Path.Combine(Path.GetTempPath(), folderPrefix + Guid.NewGuid().ToString("N"));
        System.IO.Directory.CreateDirectory(this.Folder);
    }

    protected string Folder { get; }

    public void Dispose() => System.IO.Directory.Delete(this.Folder, true);

    /// <summary>Writes <paramref name="body"/> as the main document of <paramref name="name"/>, with an empty settings part.</summary>
    protected string WriteDocx(string name, W.Body body)
    {
        string path = Path.Combine(this.Folder, name);
        using var doc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
        var main = doc.AddMainDocumentPart();
        main.AddNewPart<DocumentSettingsPart>().Settings = new W.Settings();
        main.Document = new W.Document(body);
        return path;
    }

    protected static (ChangeListData Data, Lornetec.Docx.ChangeList.Models.ClausesData? Clauses) BuildChangeList(DocxModel model)
    {
        // No rendered layout: the change list is built on one page, so no PDF renderer is needed.
        var builder = new DocxComparisonDataBuilder(new Lazy<LayoutExtractor>(() => throw new InvalidOperationException("layout not expected")));
        return builder.Build(model, RedlineSettings.Default, layout: ChangeListLayout.None);
    }
}
