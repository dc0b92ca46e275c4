// Stand-in for the DMSforLegal file location (the Renvobex integration library is not served). A
// document's URL is the path of its file on a local folder; its versions live in
// ".versions/<file name>/" beside it as "1.0", "2.0", ... with an optional "<version>.comment". The file
// itself always holds the latest version.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DMSforLegal
{
    internal sealed class FileLocation : IFileLocation
    {
        public FileLocation(string url, string siteUrl, string version)
        {
            URL = url;
            SiteURL = siteUrl;
            Version = version ?? string.Empty;
        }

        public string ObjectIdentifier => URL;
        public string Name => Path.GetFileName(URL);
        public string URL { get; }
        public string SiteURL { get; }
        public string Version { get; }

        public DateTime Modified => File.GetLastWriteTime(ContentPath);
        public string ModifiedBy => Environment.UserName;

        public string CheckInComment =>
            Version.Length > 0 && File.Exists(VersionPath(Version) + ".comment") ? File.ReadAllText(VersionPath(Version) + ".comment") : string.Empty;

        public IFileLocations Versions => new FileLocations(
            VersionLabels(URL).OrderByDescending(v => v, VersionOrder.Instance).Select(v => (IFileLocation)new FileLocation(URL, SiteURL, v)).ToList());

        public bool SaveTo(string aFilePath)
        {
            if (!File.Exists(ContentPath)) return false;
            File.Copy(ContentPath, aFilePath, true);
            return true;
        }

        public IFileLocation MakeLastVersionFileLocation()
        {
            string last = VersionLabels(URL).OrderByDescending(v => v, VersionOrder.Instance).FirstOrDefault();
            return last is null ? null : new FileLocation(URL, SiteURL, last);
        }

        /// <summary>Stores <paramref name="content"/> as the document's next version and as its current file.</summary>
        internal static string SaveNewVersion(string url, byte[] content, string comment)
        {
            string folder = VersionsFolder(url);
            Directory.CreateDirectory(folder);
            int next = VersionLabels(url).Select(v => (int)double.Parse(v, CultureInfo.InvariantCulture)).DefaultIfEmpty(0).Max() + 1;
            string version = next.ToString(CultureInfo.InvariantCulture) + ".0";
            File.WriteAllBytes(Path.Combine(folder, version), content);
            if (!string.IsNullOrEmpty(comment)) File.WriteAllText(Path.Combine(folder, version + ".comment"), comment);
            File.WriteAllBytes(url, content);
            return version;
        }

        private string ContentPath => Version.Length == 0 ? URL : VersionPath(Version);

        private string VersionPath(string version) => Path.Combine(VersionsFolder(URL), version);

        private static string VersionsFolder(string url) =>
            Path.Combine(Path.GetDirectoryName(url) ?? string.Empty, ".versions", Path.GetFileName(url));

        private static IEnumerable<string> VersionLabels(string url) =>
            Directory.Exists(VersionsFolder(url))
                ? Directory.EnumerateFiles(VersionsFolder(url)).Select(Path.GetFileName)
                    .Where(n => double.TryParse(n, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                : Enumerable.Empty<string>();

        private sealed class VersionOrder : IComparer<string>
        {
            public static readonly VersionOrder Instance = new VersionOrder();

            public int Compare(string x, string y) =>
                double.Parse(x, CultureInfo.InvariantCulture).CompareTo(double.Parse(y, CultureInfo.InvariantCulture));
        }
    }

    internal sealed class FileLocations : IFileLocations
    {
        private readonly IReadOnlyList<IFileLocation> items;

        public FileLocations(IReadOnlyList<IFileLocation> items) => this.items = items;

        public int Count => items.Count;

        public IFileLocation this[int anIndex] => items[anIndex];

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}
