/*
 * Checks access to, scans and cleans Word documents. Each public entry point first asks the OOXML
 * encryption helper to decrypt the input using the password resolver. If that fails, it reports
 * the collected issues and stops. Otherwise the decrypted bytes are opened as a DocxDocument and
 * run through the ordered step list. Alternative-format chunks in the main part are then handed to
 * the dispatching cleaner as children, under a path extended from the parent. Clean finally
 * re-serializes the document and passes it back through the encryption helper.
 */
using Aspose.Words;
using Aspose.Words.Loading;
using Aspose.Words.Saving;
using Lornetec.Aspose.Words;
using Lornetec.Docx.Format;
using Lornetec.Docx.Processor;
using Lornetec.Sweeper.Engine.Cleaners.Docx;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.ThirdParty.License;
using Lornetec.Utilities.NetStandard.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lornetec.Sweeper.Engine.Cleaners
{
  internal class DocxCleaner : ICleaner
  {
    private readonly WordsActivator wordsActivator;
    private readonly OoxmlEncryption encryption;
    private readonly IDispatchingCleaner cleaner;

    /// <summary>
    /// When no decrypt fallback is supplied, DecryptDocx is used, and it relies on the Aspose
    /// activator built here from the license repository.
    /// </summary>
    public DocxCleaner(IDispatchingCleaner cleaner, IOoxmlDecryptFallback? decryptFallback = null)
    {
      this.cleaner = cleaner;

      var license = new LicenseRepository(new SweeperThirdPartyLicenseAccessControl());
      this.wordsActivator = new WordsActivator(license);
      this.encryption = new OoxmlEncryption(decryptFallback ?? new DelegateDecryptFallback(this.DecryptDocx));
    }

    /// <summary>
    /// A fresh array is built on every call, and Scan and Clean both run its steps in array order;
    /// EmbeddedImages is the only step given the dispatching cleaner and config.
    /// </summary>
    private Docx.IStep[] PrepareCleaningSteps(IDateFormatter formatter, Config config) => new Docx.IStep[]
    {
      new Docx.XmlComments(),
      new Docx.CoreProperties(formatter),
      new Docx.ExtendedProperties(),
      new Docx.CustomProperties(),
      new Docx.DocumentSettings(),
      new Docx.VbaCode(),
      new Docx.DocumentVariables(),
      new Docx.Thumbnails(),
      new Docx.OleObjects(),
      new Docx.InkAnnotations(),
      new Docx.CachedFields(),
      new Docx.Hyperlinks(),
      new Docx.TextStyling(),
      new Docx.Comments(formatter),
      new Docx.MainContent(formatter),
      new Docx.Bookmarks(),
      new Docx.ContentContainers(),
      new Docx.CustomUI(),
      new Docx.EmbeddedImages(cleaner, config)
    };

    /// <summary>
    /// A successfully decrypted document contributes no issues of its own here; only issues from
    /// its alt chunks are returned, each tied to the chunk's extended path.
    /// </summary>
    public IEnumerable<IssueItem> CheckAccess(IPasswordResolver resolver, ResourceNode path, Stream source)
    {
      var issues = new List<Issue>();
      if (encryption.TryDecrypt(resolver, path, source, issues, out var result))
        return CheckDecryptedAccess(resolver, path, result.Stream);

      return issues.Select(i => new IssueItem(path, i));
    }

    private IEnumerable<IssueItem> CheckDecryptedAccess(IPasswordResolver resolver,
      ResourceNode path,
      Stream source)
    {
      // Scan opens documents with false as well, while Clean passes true for the documents it
      // changes.
      using var document = DocxDocument.Open(source.ReadFully(), false);
      // ToList forces every child check to run now, while the document is still open; a lazy
      // sequence would be enumerated after the using disposes it.
      return document.MainDocxPart.GetAltChunks().SelectMany(p =>
        cleaner.CheckChildAccess(resolver, path, p.Uri.OriginalString, p.GetStream())).ToList();
    }

    public void Scan(Config config, ScanReportBuilder report, ResourceNode path, Stream stream)
    {
      var issues = new List<Issue>();
      if (!encryption.TryDecrypt(config.PasswordResolver, path, stream, issues, out var result))
      {
        issues.ForEach(i => report.Add(path, i));
        return;
      }

      using (var document = DocxDocument.Open(result.Stream.ReadFully(), false))
      {
        var scanner = report.WithPath(path);
        var formatter = new DateFormatter(config.Culture, config.TimeZone);
        foreach (var step in this.PrepareCleaningSteps(formatter, config))
          step.Scan(document, scanner);

        // Chunks are scanned only after every step has reported, and each chunk's URI becomes the
        // child name appended to the report path.
        foreach (var chunk in document.MainDocxPart.GetAltChunks())
          cleaner.ScanChild(config, report, path, chunk.Uri.OriginalString, chunk.GetStream().AsSeekable());
      }
    }

    public Stream Clean(Config config, CleaningReportBuilder report, ResourceNode path, Stream source)
    {
      var issues = new List<Issue>();
      // The source is copied into memory so that, if decryption fails, these same bytes can be
      // returned unchanged.
      var output = source.ToMemoryStream();

      if (!encryption.TryDecrypt(config.PasswordResolver, path, output, issues, out var result))
      {
        issues.ForEach(i => report.Add(path, i));
        // TryDecrypt may have read the stream, so it is rewound before it is handed back.
        output.Position = 0;
        return output;
      }

      var content = result.Stream.ReadFully();
      var scanner = report.WithPath(path);

      var formatter = new DateFormatter(config.Culture, config.TimeZone);
      var main = new Docx.MainContent(formatter);

      // XmlComments gets a pass of its own, and the bytes are re-serialized and reopened so the
      // main pass sees the result; the step also appears first in the step list, so it runs twice.
      using (var earlyDocument = DocxDocument.Open(content, true))
      {
        new Docx.XmlComments().Clean(config.Policy, earlyDocument, scanner);
        content = earlyDocument.GetDocumentByteArray();
      }

      using (var document = DocxDocument.Open(content, true))
      {
        // Once any tracked changes are removed - TrackedChanges.Remove strategy -
        // the revisions still need to be accepted, to fill any blank paragraphs.
        if (config.Policy.GetAction(path, MetadataKind.TrackedChanges) is Policies.CleaningAction.Remove)
        {
          // Revisions are reported before they are accepted, because accepting them removes the
          // markup the report is built from.
          main.ReportRemovedRevisions(document, scanner);
          InPlaceRevisionAcceptor.AcceptRevisionsInPlace(document, false);
        }
        else
        {
          // When tracked changes are not removed, only revision attributes are cleaned under the
          // policy, and the revisions stay in the document.
          main.CleanRevisionAttributes(config.Policy, document, scanner);
        }

        foreach (var step in this.PrepareCleaningSteps(formatter, config))
          step.Clean(config.Policy, document, scanner);

        foreach (var chunk in document.MainDocxPart.GetAltChunks())
        {
          // The cleaned child replaces the chunk's data only after the original chunk stream has
          // been closed, so that stream is no longer open when FeedData runs.
          using var chunkStream = chunk.GetStream().AsSeekable();
          using var cleanedStream = cleaner.CleanChild(config, report, path, chunk.Uri.OriginalString, chunkStream);
          chunkStream.Close();
          chunk.FeedData(cleanedStream);
        }

        var documentBytes = document.GetDocumentByteArray();
        // We close this document because we later wrap it as a MemoryStream
        // and the destroyed document can be erncrypted (even if the docx was not encrypted).
        document.Dispose();
        // The result of TryDecrypt goes to Reencrypt together with the cleaned bytes.
        var memoryStream = new MemoryStream(documentBytes.Length);
        memoryStream.Write(documentBytes, 0, documentBytes.Length);
        return encryption.Reencrypt(memoryStream, result);
      }
    }

    /// <returns>True when the document can be processed given the password resolver.</returns>
    private bool DecryptDocx(Stream stream, string password, List<Issue> issues, out Stream outputStream)
    {
      // Activation runs before each load, so every decryption attempt needs a usable license.
      wordsActivator.Activate();
      var loadOptions = new LoadOptions
      {
        Password = password,
        WarningCallback = new WarningCallback(issues)
      };

      var saveOptions = new OoxmlSaveOptions();

      try
      {
        var doc = new Document(stream, loadOptions);
        outputStream = new MemoryStream();
        doc.Save(outputStream, saveOptions);
        outputStream.Position = 0;
        return true;
      }
      catch (FileCorruptedException)
      {
        // A warning may add issues even when true is returned; on any exception the output becomes
        // Stream.Null.
        issues.Add(new Issue.LoadFailure("File corrupted"));
      }
      catch (IncorrectPasswordException)
      {
        // A null password that fails is reported as a missing password, and any non-null one as
        // invalid.
        issues.Add(password != null ? new Issue.PasswordInvalid() : new Issue.PasswordRequired());
      }
      catch (Exception e)
      {
        issues.Add(new Issue.EngineFailure(e.Message));
      }

      outputStream = Stream.Null;
      return false;
    }

    /// <summary>
    /// Appends each load warning to the issue list that DecryptDocx shares with the encryption
    /// helper.
    /// </summary>
    private class WarningCallback : IWarningCallback
    {
      private readonly List<Issue> issues;

      public WarningCallback(List<Issue> issues)
      {
        this.issues = issues;
      }

      void IWarningCallback.Warning(WarningInfo info)
      {
        issues.Add(new Issue.LoadFailure(info.Description));
      }
    }
  }

  /// <summary>
  /// Each helper builds a child ResourceId from the file path, extends the parent path with it and
  /// passes the child's extension to the dispatching cleaner.
  /// </summary>
  internal static class CleanerExtensions
  {
    public static IEnumerable<IssueItem> CheckChildAccess(this IDispatchingCleaner cleaner,
      IPasswordResolver passwordResolver,
      ResourceNode parent,
      Utilities.NetStandard.Files.FilePath child,
      Stream stream)
    {
      var id = ResourceId.From(child);
      var path = parent.Extend(id);
      return cleaner.CheckAccess(passwordResolver, path, stream, child.Extension);
    }

    public static void ScanChild(this IDispatchingCleaner cleaner,
      Config config,
      ScanReportBuilder report,
      ResourcePath parent,
      Utilities.NetStandard.Files.FilePath child,
      Stream stream)
    {
      var id = ResourceId.From(child);
      var path = parent.Extend(id);
      cleaner.Scan(config, report, path, stream, child.Extension);
    }

    public static Stream CleanChild(this IDispatchingCleaner cleaner,
      Config config,
      CleaningReportBuilder report,
      ResourcePath parent,
      Utilities.NetStandard.Files.FilePath child,
      Stream stream)
    {
      var id = ResourceId.From(child);
      var path = parent.Extend(id);
      return cleaner.Clean(config, report, path, stream, child.Extension);
    }
  }
}
