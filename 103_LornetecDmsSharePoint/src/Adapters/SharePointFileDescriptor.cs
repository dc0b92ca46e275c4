using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Files;
using System;
using System.Web;

namespace Lornetec.Dms.SharePoint.Adapters
{
    /// <summary>
    /// <see cref="IDmsInputFile"/> for SharePoint. Carries a file name, a
    /// resource path (which encodes the locator so the file can be resolved
    /// later), and an optional pinned <c>FileVersionId</c> that round-trips
    /// with the file so a previously-selected version is restored on next load.
    ///
    /// FileVersionId is opaque to this class; the round-trip is via the resource path.
    /// </summary>
    public class SharePointFileDescriptor : IDmsInputFile
    {
        private readonly FileName _fileName;
        private readonly ISharePointFileLocator _fileLocator;
        /// <summary>
        /// Null means the latest version; any non-null value pins a version and is written into
        /// ResourcePath.
        /// </summary>
        private readonly string _fileVersionId;

        // Modified date/by are not part of the resource path. They may be null when
        // the descriptor is reconstructed from a resource path.
        private readonly string _modifiedDateText;
        private readonly string _modifiedByText;

        /// <summary>
        /// Optional link to be provided to the user, when applicable.
        /// </summary>
        private readonly string _dmsLink;

        /// <summary>
        /// Sign-in account id that owns the tokens required to access this file —
        /// round-tripped via the resource path, so resolution never relies on live
        /// session state. Null/empty when unknown.
        /// </summary>
        private readonly string _owningHomeAccountId;

        /// <summary>
        /// Holds the name without any version suffix; DisplayFileName adds the suffix on top of it.
        /// </summary>
        private FileName _OriginalFileName { get { return _fileName; } }

        /// <summary>
        /// File locator information contains information about how to
        /// locate/resolve this file — for instance the DriveId and DriveItemId
        /// when accessing through the Graph API.
        /// </summary>
        internal ISharePointFileLocator FileLocator { get { return _fileLocator; } }

        /// <summary>
        /// Version identifier round-tripped with the file when pinning a specific
        /// SharePoint version. Opaque to this type. Null means latest.
        /// </summary>
        public string FileVersionId { get { return _fileVersionId; } }

        /// <summary>
        /// <see cref="IInputFile.Version"/> — sourced from <see cref="FileVersionId"/>.
        /// </summary>
        public string Version => FileVersionId;

        /// <summary>
        /// <see cref="IInputFile.DisplayVersion"/> — the same as <see cref="Version"/>.
        /// </summary>
        public string DisplayVersion => Version;

        /// <summary>
        /// Sign-in account id that owns the tokens required to access this file (see the
        /// ResourceIdentifier encoding); null if unknown.
        /// </summary>
        public string OwningHomeAccountId => _owningHomeAccountId;

        internal SharePointFileDescriptor(
            FileName fileName,
            ISharePointFileLocator fileLocator,
            string fileVersionId,
            string modifiedDateText = null,
            string modifiedByText = null,
            string dmsLink = null,
            string owningHomeAccountId = null)
        {
            _fileName = fileName;
            _fileLocator = fileLocator;
            _fileVersionId = fileVersionId;
            _modifiedDateText = modifiedDateText;
            _modifiedByText = modifiedByText;
            _dmsLink = dmsLink;
            _owningHomeAccountId = owningHomeAccountId;
        }

        /// <summary>
        /// Indicates if the file has been loaded from the current source.
        /// </summary>
        public FileSource Source { get { return FileSource.SharePoint; } }

        /// <summary>
        /// Takes the text before the first dot, e.g. "3.0" gives "3"; a version with no dot comes
        /// back whole, and no version gives null.
        /// </summary>
        public string MajorVersion { get { return Version?.Split('.')[0]; } }

        /// <summary>
        /// Display name — base file name with version suffix when a specific
        /// version is pinned, e.g. <c>Spec.docx [V12345]</c>.
        /// </summary>
        public FileName DisplayFileName
        {
            get
            {
                // Only a null id means latest; an empty id still gets a suffix, giving " [V]".
                if (_fileVersionId == null)
                {
                    return _OriginalFileName;
                }

                return _OriginalFileName.WithSuffix($" [V{_fileVersionId}]");
            }
        }

        /// <summary>
        /// Date the file was last modified, as text; null if unknown.
        /// </summary>
        public string ModifiedDateText
        {
            get { return _modifiedDateText; }
        }

        /// <summary>
        /// Name of the user that last modified the file, as text; null if unknown.
        /// </summary>
        public string ModifiedByText
        {
            get { return _modifiedByText; }
        }

        /// <summary>
        /// Optional external link to be provided to the user when the file
        /// displays its metadata, when available.
        /// </summary>
        public string DmsLink { get { return _dmsLink; } }

        /// <summary>
        /// Optional identifier for the document being loaded.
        /// </summary>
        public string DocumentId { get { return string.Empty; } }

        /// <summary>
        /// Optional scope for the document being loaded.
        /// </summary>
        public string DocumentScope { get { return string.Empty; } }

        /// <summary>
        /// The file name without any version suffix.
        /// </summary>
        public FileName OriginalFileName { get { return _OriginalFileName; } }

        /// <summary>
        /// A unique identifier that resolves to a specific version of this exact file.
        /// Round-trips so the file can be resolved deterministically without asking
        /// the user to re-browse for it.
        /// </summary>
        public string ResourcePath
        {
            get {
                // Parsing an empty string gives an encoding collection, so ToString URL-encodes
                // the values and the resolver can decode them.
                var queryString = HttpUtility.ParseQueryString(string.Empty);
                queryString.Add("fileName", _fileName.ToString());
                // The locator writes its own keys, such as driveId and driveItemId or url, which
                // the resolver reads back by those names.
                this.FileLocator.ExportValues(queryString);
                if (this.FileVersionId != null)
                {
                    queryString.Add("fileVersionId", this.FileVersionId);
                }
                // Absent and empty owners are both omitted, and the resolver maps both back to
                // null, so they round-trip as equal.
                if (!string.IsNullOrEmpty(this.OwningHomeAccountId))
                {
                    queryString.Add("owningHomeAccountId", this.OwningHomeAccountId);
                }

                // Produces e.g. "sharepoint:fileName=Spec.docx&driveId=..."; the lowercase prefix
                // must match what CanHandle tests for.
                string resourcePath =
                    (this.Source.ToString().ToLowerInvariant()) + ":" + queryString.ToString();
                return resourcePath;
            }
        }

        /// <summary>
        /// Returns a copy of this descriptor with the file version set to the selected version.
        /// The version round-trips via ResourcePath. Null clears it (use the latest).
        /// </summary>
        /// <remarks>
        /// Optional metadata parameters (<paramref name="modifiedDateText"/>,
        /// <paramref name="modifiedByText"/>) are carried on the returned descriptor.
        /// </remarks>
        public SharePointFileDescriptor With(string fileVersionId, string modifiedDateText = null, string modifiedByText = null)
        {
            // Metadata not passed in becomes null instead of keeping this descriptor's values;
            // link, locator and owner are kept.
            return new SharePointFileDescriptor(_fileName, this.FileLocator, fileVersionId, modifiedDateText, modifiedByText, this._dmsLink, this.OwningHomeAccountId);
        }

        /// <summary>
        /// Returns a copy of this descriptor with the version pin and modification metadata
        /// cleared — i.e. the latest version.
        /// </summary>
        public SharePointFileDescriptor WithoutVersion()
        {
            return new SharePointFileDescriptor(_fileName, this.FileLocator, null, null, null, this._dmsLink, this.OwningHomeAccountId);
        }

        /// <summary>
        /// Returns a copy of this descriptor with <see cref="OwningHomeAccountId"/> set — the
        /// sign-in account required to access this file.
        /// </summary>
        public SharePointFileDescriptor WithOwningHomeAccount(string homeAccountId)
        {
            return new SharePointFileDescriptor(_fileName, this.FileLocator, this.FileVersionId, this.ModifiedDateText, this.ModifiedByText, this._dmsLink, homeAccountId);
        }

        /// <inheritdoc />
        public bool Equals(IInputFile other)
        {
            // Equality follows ResourcePath, so modified date/by and the link never affect it, but
            // version and owner do.
            return other != null && this.ResourcePath == other.ResourcePath;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return this.ResourcePath;
        }
    }
}
