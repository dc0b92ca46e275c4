/*
 * Immutable descriptor for one DMS document version, built either from a DMS file location or from
 * a parsed resource identifier. Its ResourcePath packs the source name, file name, URL, site URL
 * and version into a colon-separated string. That string serves as identity for Equals and
 * ToString, and it is the form the resolver parses back.
 */
using System;
using DMSforLegal;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Renvobex {
    public class RenvobexFileDescriptor :  InputFile.IDmsInputFile {
        private readonly string _url;
        private readonly string _siteUrl;
        private readonly FileName _fileName;
        private readonly string _version;
        private readonly string _versionComment;
        private readonly string _modifiedDateText;
        private readonly string _modifiedByText;

        internal RenvobexFileDescriptor(
            string url, string siteUrl, FileName fileName, string version,
            string versionComment = null, string modifiedDateText = null, string modifiedByText = null) {
            _url = url;
            _siteUrl = siteUrl;
            _fileName = fileName;
            _version = version;
            _versionComment = versionComment;
            _modifiedDateText = modifiedDateText;
            _modifiedByText = modifiedByText;
        }

        /// <summary>
        /// Copies every field of the DMS file location, storing the modified time as round-trip
        /// ("o") format text.
        /// </summary>
        internal static RenvobexFileDescriptor From(IFileLocation loc) {
            return new RenvobexFileDescriptor(
                loc.URL, loc.SiteURL, FileName.Parse(loc.Name), loc.Version,
                loc.CheckInComment, loc.Modified.ToString("o"), loc.ModifiedBy);
        }

        public string Url => _url;

        public string SiteUrl => _siteUrl;

        private FileName FileName => _fileName;

        public string Version => _version;

        public string VersionComment => _versionComment;

        public string ModifiedDateText => _modifiedDateText;

        public string ModifiedByText => _modifiedByText;

        public string DmsLink => Url;

        public string DocumentId => string.Empty;

        public string DocumentScope => string.Empty;

        public FileSource Source => FileSource.Renvobex;

        /// <summary>
        /// The loader names its temporary download after this value, so the version and version
        /// comment affect the local file name.
        /// </summary>
        public FileName DisplayFileName => FileName.WithVersionSuffix(Version, VersionComment);

        public FileName OriginalFileName => FileName;

        /// <summary>
        /// Returns the text before the first dot of the version, so "3.2" gives "3". A version with
        /// no dot is returned whole, and null stays null.
        /// </summary>
        public string MajorVersion => Version?.Split('.')[0];

        public string DisplayVersion => Version;

        /// <summary>
        /// The three text parts are Base64-encoded UTF-8, whose alphabet has no colon, so only the
        /// version can add extra separators. For example, source Renvobex yields the prefix
        /// "renvobex", which matches the resolver's keyword check.
        /// </summary>
        public string ResourcePath {
            get {
                string encodedFileName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(FileName.ToString()));
                string encodedItemId = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Url));
                string encodedListName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(SiteUrl));

                // renvobex:fileName:url:siteUrl:version
                return $"{Source.ToString().ToLowerInvariant()}:{encodedFileName}:{encodedItemId}:{encodedListName}:{Version}";
            }
        }

        /// <summary>
        /// Identity rests only on ResourcePath, so the comment, modified date and modified-by
        /// fields are ignored. A descriptor rebuilt by the resolver without them still equals the
        /// original.
        /// </summary>
        public bool Equals(InputFile.IInputFile other) {
            return other != null && ResourcePath == other.ResourcePath;
        }

        public override string ToString() {
            return ResourcePath;
        }
    }
}
