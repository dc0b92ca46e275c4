/*
 * Describes one iManage document, optionally one version of it and optionally a local copy, as an
 * immutable record that other DMS code uses through IDmsInputFile and IInputFileMetadata. The
 * constructor is the one place that fills the fields. FromRestDocument, WithTenantHint and the
 * versions provider create instances through it, while WithDmsLink copies with a record
 * with-expression. ResourcePath is the identity string: ToString returns it and Equals(IInputFile)
 * compares it, so a descriptor with a local path differs from the same document held only in the
 * DMS.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Imanage.Adapters;

/// <summary>
/// A DMS input file identified by iManage Work <c>(Tenant!Library!DocumentNumber.VersionNumber)</c>.
/// </summary>
public partial record ImanageFileDescriptor : IDmsInputFile, IInputFileMetadata
{
    /// <summary>
    /// Set only in the constructor, from the file name passed in; a with-expression keeps the
    /// copied value.
    /// </summary>
    private readonly FileName _originalFileName;
    private readonly FileName _fileName;
    private readonly string _library;
    private readonly long _documentNumber;
    private readonly long? _versionNumber;
    private readonly FilePath _localFilePath;
    private readonly string _tenant;
    private readonly string _authorDescriptionText;
    private readonly string _editDateText;
    private readonly string _commentText;

    internal ImanageFileDescriptor(
        FileName fileName,
        string library,
        long documentNumber,
        long? versionNumber,
        FilePath localFilePath = null,
        string tenant = null,
        string authorDescriptionText = null,
        string editDateText = null,
        string commentText = null)
    {
        _fileName = fileName;
        _library = library;
        _documentNumber = documentNumber;
        _versionNumber = versionNumber;
        LocalFilePath = localFilePath;
        _originalFileName = _FileName;
        _tenant = tenant;
        _authorDescriptionText = authorDescriptionText;
        _editDateText = editDateText;
        _commentText = commentText;
    }

    public FileSource Source => FileSource.Imanage;

    /// <summary>
    /// A local path, when present, is the whole identity. Otherwise the lower-cased source, the
    /// file name and ResourceId are joined by colons, with '@' and the tenant added when a tenant
    /// is set. For example, library LIB, document 123, version 4 and tenant T give a path that ends
    /// in ':LIB!123.4@T'.
    /// </summary>
    public string ResourcePath => _localFilePath != null ? (string)_localFilePath :
        $"{Source.ToString().ToLowerInvariant()}:{_fileName}:{ResourceId}" + (string.IsNullOrWhiteSpace(Tenant) ? "" : "@" + Tenant);

    public FileName DisplayFileName
    {
        get
        {
            var parts = new List<string>();
            parts.Add(DocumentNumber.ToString(CultureInfo.InvariantCulture));
            if (VersionNumber.HasValue)
            {
                parts.Add($"V{VersionNumber}");
            }

            if (!string.IsNullOrWhiteSpace(Tenant))
            {
                parts.Add(Tenant);
            }
            // For document 123, version 4 and tenant T the suffix is ' [123 V4 T]', and a local
            // copy appends ' (local)' before WithSuffix receives it.
            var buffer = $" [{string.Join(" ", parts)}]";
            if (_localFilePath != null)
            {
                buffer += " (local)";
            }
            return _fileName.WithSuffix(buffer);
        }
    }

    public FileName OriginalFileName => _originalFileName;

    /// <summary>
    /// Leaves out the '.version' part when no version is set, giving 'LIB!123' rather than
    /// 'LIB!123.4'.
    /// </summary>
    internal string ResourceId => VersionNumber.HasValue ? FormattableString.Invariant($"{Library}!{DocumentNumber}.{VersionNumber}") : FormattableString.Invariant($"{Library}!{DocumentNumber}");

    private FileName _FileName => _fileName;

    public string Library => _library;

    internal long DocumentNumber => _documentNumber;
    internal long? VersionNumber => _versionNumber;

    public FilePath LocalFilePath
    {
        get => _localFilePath;
        internal init => _localFilePath = value;
    }

    public string Tenant => _tenant;

    public string AuthorDescriptionText => _authorDescriptionText;

    public string EditDateText => _editDateText;

    public string CommentText => _commentText;

    string? IInputFileMetadata.ModifiedDateText => EditDateText;

    string? IInputFileMetadata.ModifiedByText => AuthorDescriptionText;

    /// <inheritdoc />
    public string? DocumentId => DocumentNumber.ToString(CultureInfo.InvariantCulture);

    /// <inheritdoc />
    public string? DocumentScope => FormattableString.Invariant($"{Tenant}!{Library}");

    public string? Version => VersionNumber?.ToString(CultureInfo.InvariantCulture);

    /// <inheritdoc />
    public string? MajorVersion => Version?.Split('.')[0];

    public string? DisplayVersion => Version;

    /// <summary>
    /// This is not a constructor parameter, so any code that rebuilds through the constructor must
    /// copy it by hand.
    /// </summary>
    public string DmsLink { get; init; }

    public static ImanageFileDescriptor FromRestDocument(string fileName, string library, long documentNumber, long? versionNumber, string tenantHint = null)
    {
        FileName fn = fileName.ToWindowsFriendlyFileName();
        return new ImanageFileDescriptor(fn, library, documentNumber, versionNumber, tenant: tenantHint);
    }

    public ImanageFileDescriptor WithTenantHint(string tenantHint)
    {
        // The tenant has no init accessor, so a with-expression cannot change it and a full
        // rebuild is needed; this also resets OriginalFileName to the current file name.
        return new ImanageFileDescriptor(_fileName, Library, DocumentNumber, VersionNumber, LocalFilePath, tenantHint, AuthorDescriptionText, EditDateText, CommentText)
        {
            DmsLink = DmsLink
        };
    }

    public ImanageFileDescriptor WithDmsLink(string dmsLink)
    {
        return this with { DmsLink = dmsLink };
    }

    /// <summary>
    /// Only ResourcePath is compared, so descriptors whose metadata differs still count as equal
    /// when their paths match.
    /// </summary>
    public bool Equals(IInputFile other)
    {
        return other != null && this.ResourcePath == other.ResourcePath;
    }

    public override string ToString()
    {
        return ResourcePath;
    }
}
