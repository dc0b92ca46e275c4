/*
 * Wraps an OPC package as an editable Word document model. Create starts from a new package, Open
 * parses a file's bytes, and both go through CreateFromOpcPackage so the package is disposed if
 * building the model throws. The constructor builds a MainDocumentPart over the package's main
 * part, and edits stay in that object graph until Flush writes them back into the package. Clone
 * and Save flush first, and the model owns the package and releases it on Dispose.
 */
using Lornetec.Opc;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lornetec.Docx.Model
{
  public sealed class DocxModel : IDisposable
  {
    private readonly OpcPackage package;
    private readonly DocxModelOpenOptions options;
    /// <summary>
    /// Null for a model made by Create until its first Save; Open sets it, and so does each Save
    /// that completes.
    /// </summary>
    private FilePath? filePath;

    public FilePath? FilePath
    {
      get => filePath;
      private set => filePath = value;
    }

    // ReSharper disable once InconsistentNaming
    private readonly MainDocumentPart _MainDocumentPart;

    // ReSharper disable once ConvertToAutoPropertyWhenPossible
    public MainDocumentPart MainDocumentPart => _MainDocumentPart;

    private DocxModel(OpcPackage package, DocxModelOpenOptions options)
    {
      this.package = package;
      this.options = options;
      _MainDocumentPart = new MainDocumentPart(Packaging.ModelPackage.GetOrAddMainPart(package));
    }

    public static DocxModel Create()
    {
      var options = new DocxModelOpenOptions();

      return CreateFromOpcPackage(
        OpcPackage.Create(new OpcOpenOptions
        {
          Limits = options.Limits,
        }),
       options);
    }

    public static DocxModel Open(FilePath filePath, DocxModelOpenOptions? options = null)
    {
      var openOptions = options ?? new DocxModelOpenOptions();

      // The whole file is read into a byte array and parsed from a read-only memory stream that is
      // disposed when Open returns, so the model keeps no stream on the file.
      var buffer = FileUtils.ReadBytesOfFileWithoutLock((string)filePath);
      using var memory = new MemoryStream(buffer, writable: false);
      var result = CreateFromOpcPackage(
        OpcPackage.Open(
          memory,
          new OpcOpenOptions
          {
            Limits = openOptions.Limits,
          }),
        openOptions);
      result.FilePath = filePath;
      return result;
    }

    /// <summary>
    /// Creates a DocxModel from an OpcPackage, ensuring that if an exception is thrown,
    /// the package is disposed.
    /// </summary>
    /// <param name="package">The package to use.</param>
    /// <returns>A DocxModel created from the <paramref name="package"/>.</returns>
    private static DocxModel CreateFromOpcPackage(OpcPackage package, DocxModelOpenOptions openOptions)
    {
      try
      {
        return new DocxModel(package, openOptions);
      }
      catch
      {
        package.Dispose();
        throw;
      }
    }
    /// <summary>
    /// The concatenation is built in the opposite order and then reversed, so the main document
    /// root comes first, followed by header roots, footer roots, footnotes and endnotes, each group
    /// in reversed order; Reverse buffers the whole sequence before yielding.
    /// </summary>
    public IEnumerable<Content.DocxContentContainer> ContentPartRoots => MainDocumentPart.Endnotes
        .Cast<Content.DocxContentContainer>()
        .Concat(MainDocumentPart.Footnotes)
        .Concat(MainDocumentPart.Footers.Parts.Select(part => part.Root))
        .Concat(MainDocumentPart.Headers.Parts.Select(part => part.Root))
        .Concat(new[] { MainDocumentPart.Root })
        .Reverse();

    public DocxModel Clone()
    {
      // Flushing first makes the fork carry the current in-memory edits rather than the last
      // serialized XML.
      Flush();

      return CreateFromOpcPackage(package.Fork(), options);
    }

    public void Save(FilePath outputPath)
    {
      // The check applies only to a model that has a path, so one from Create can save anywhere;
      // FileMode.Create then overwrites any existing file at outputPath.
      if (FilePath != null && outputPath == FilePath) throw new ArgumentException("Must save DocxModel to new location");

      Flush();

      outputPath.EnsureWritable();

      using var fs = new FileStream((string)outputPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
      package.WriteTo(fs);
      FilePath = outputPath;
    }

    public void Dispose()
    {
      package.Dispose();
    }

    private void Flush()
    {
      MainDocumentPart.Flush();
    }
  }
}
