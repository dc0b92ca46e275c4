/*
 * Handles ZIP archives by walking their entries and passing each file entry to the dispatching
 * cleaner for access checks, scanning or cleaning. The password comes from the resolver for the
 * archive's resource. Cleaning rebuilds the archive in memory: supported entries are replaced by
 * their cleaned output and other entries are copied unchanged. Password failures that SharpZipLib
 * raises are turned into report issues.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace Lornetec.Sweeper.Engine.Cleaners {
  internal class ZipCleaner : ICleaner {
    private readonly IDispatchingCleaner cleaner;

    public ZipCleaner(IDispatchingCleaner cleaner) {
      this.cleaner = cleaner;
    }

    public IEnumerable<IssueItem> CheckAccess(
        IPasswordResolver passwords, ResourceNode resource, Stream stream) {
      // With no password and any encrypted entry, only PasswordRequired is returned and no child
      // is visited. Otherwise the first ZipException raised while reading an entry records
      // PasswordInvalid and stops the walk.
      List<IssueItem> issues = new();
      using ZipFile zf = new(stream);

      string? password = passwords.GetPassword(resource);
      if (password.IsNullOrEmpty()) {
        if (zf.Entries().Any(static e => e.IsCrypted)) {
          issues.Add(new(resource, new Issue.PasswordRequired()));
          return issues;
        }
      }
      if (!password.IsNullOrEmpty()) {
        zf.Password = password;
      }
      foreach (ZipEntry entry in zf.Entries()) {
        if (!entry.IsFile) {
          continue;
        }
        FilePath path = entry.Name;
        ResourceId.From(path);
        try {
          using Stream input = zf.GetInputStream(entry);
          IEnumerable<IssueItem> childIssues = cleaner.CheckChildAccess(
              passwords, resource, path, input);
          issues.AddRange(childIssues);
        }
        catch (ZipException) {
          issues.Add(new(resource, new Issue.PasswordInvalid()));
          break;
        }
      }
      return issues;
    }

    public void Scan(
        Config config, ScanReportBuilder report, ResourceNode path, Stream stream) {
      using ZipFile archive = new(stream);

      byte[] buffer = new byte[4096];
      string? password = config.PasswordResolver.GetPassword(path);
      report.WithPath(path);

      if (!password.IsNullOrEmpty()) {
        archive.Password = password;
      }

      // Progress is reported before the directory check, so directories count too. For example,
      // the third of ten entries reports (3, 10).
      List<ZipEntry> entries = archive.Entries().ToList();
      int count = entries.Count;
      HashSet<Issue> seenIssues = new();

      for (int i = 0; i < entries.Count; i++) {
        ZipEntry entry = entries[i];
        FilePath entryPath = entry.Name;
        config.ReportProgress(i + 1, count, entryPath);

        if (!entry.IsFile) {
          continue;
        }

        try {
          Stream raw = archive.GetInputStream(entry);

          // Buffer into memory before processing child files.
          // Inner archives may call archive.Close(), which would
          // invalidate lazy input streams that read directly.
          // Buffering also avoids SharpZipLib's 4096-byte read limit
          // on lazy streams, which would truncate larger files.
          MemoryStream buffered = new();
          StreamUtils.Copy(raw, buffered, buffer);
          buffered.Position = 0;

          cleaner.ScanChild(config, report, path, entryPath, buffered);
        }
        catch (ZipException ex) when (TryMapZipException(ex, out Issue? issue)) {
          // Mapped issues already in seenIssues are skipped, so a repeat that compares equal is
          // reported only once per archive. ZipExceptions that cannot be mapped fail the filter
          // and propagate.
          if (seenIssues.Contains(issue)) {
            continue;
          }
          report.Add(path, issue);
          seenIssues.Add(issue);
        }
      }
    }

    public Stream Clean(Config config, CleaningReportBuilder builder, ResourceNode path, Stream source) {
      try {
        return this.CleanInternal(config, builder, path, source);
      }
      catch (ZipException ex) when (TryMapZipException(ex, out Issue? issue)) {
        builder.Add(path, issue);
        source.Position = 0;
        return source.ToMemoryStream();
      }
    }

    public Stream CleanInternal(
        Config config, CleaningReportBuilder report, ResourceNode path, Stream source) {
      byte[] buffer = new byte[4096];
      string? password = config.PasswordResolver.GetPassword(path);
      MemoryStream output = new();

      using ZipOutputStream archive = new(output);
      report.WithPath(path);
      // Keeping output open lets it survive the disposal of archive, so it can be rewound and
      // returned.
      archive.IsStreamOwner = false;
      archive.SetLevel(5); // Equivalent to the default level in 7-zip.

      using ZipFile inputArchive = new(source, true, null);

      if (password != null) {
        inputArchive.Password = password;
        archive.Password = password;
      }

      List<ZipEntry> entries = inputArchive.Entries().ToList();
      int count = entries.Count;

      for (int i = 0; i < entries.Count; i++) {
        ZipEntry entry = entries[i];
        FilePath entryPath = entry.Name;

        config.ReportProgress(i + 1, count, entryPath);

        if (!entry.IsFile) {
          continue;
        }

        using Stream input = inputArchive.GetInputStream(entry);

        // Only the name, a fixed timestamp and the encryption flags are set on the new entry, so
        // every rebuilt entry carries the same date.
        archive.PutNextEntry(new ZipEntry(entryPath) {
          DateTime = EpochStart,

          // Preserve encryption properties from the original entry
          IsCrypted = entry.IsCrypted,
          AESKeySize = entry.AESKeySize,
        });

        // Entries whose extension the dispatching cleaner supports are cleaned. Every other file
        // entry is copied byte for byte below.
        if (this.cleaner.SupportedExtensions.Contains(entryPath.Extension)) {
          // Buffer the input so that cleaners can safely open inner archives
          // that may call Close() on the parent stream (e.g. OpenXML's
          // Package.Open does this), which would invalidate the lazy
          // ZipEntry stream.
          MemoryStream buffered = new();
          StreamUtils.Copy(input, buffered, buffer);
          buffered.Position = 0;

          using Stream cleaned = this.cleaner.CleanChild(
            config, report, path, entryPath, buffered);
          StreamUtils.Copy(cleaned, archive, buffer);
          archive.CloseEntry();
          continue;
        }

        ResourceNode unsupportedPath = path.Extend(ResourceId.From(entryPath));

        // Unsupported entries are flagged unless the allowlist says they carry no metadata, but
        // they are still copied either way.
        if (!NoMetadataAllowlist.IsAllowlisted(unsupportedPath)) {
          report.Add(unsupportedPath, new Issue.UnsupportedFile());
        }
        StreamUtils.Copy(input, archive, buffer);

        archive.CloseEntry();
      }
      // Finish has to run before output is rewound, or the returned stream would be missing the
      // archive's closing records.
      archive.Finish();
      output.Position = 0;
      return output;
    }

    private static readonly DateTime EpochStart = new(1970, 1, 1, 0, 0, 0);

    /// <summary>
    /// Matching is done on the message prefix, ignoring case. Any other message returns false, so
    /// the catch filters let that exception propagate.
    /// </summary>
    internal static bool TryMapZipException(
        ZipException ex, [NotNullWhen(true)] out Issue? issue) {
      issue = null;

      if (ex.Message.StartsWithIgnoringCase("No password available")) {
        issue = new Issue.PasswordRequired();
        return true;
      }
      if (ex.Message.StartsWithIgnoringCase("Invalid password")) {
        issue = new Issue.PasswordInvalid();
        return true;
      }
      return false;
    }
  }
}
