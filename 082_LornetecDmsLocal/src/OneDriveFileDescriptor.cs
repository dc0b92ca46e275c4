/*
 * Describes a OneDrive input file by a Uri parsed from the resource path; its local path and file
 * names come from the Uri's LocalPath.
 */
using System;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Local
{
    /// <summary>
    /// Represents a local file acquired from OneDrive.
    /// </summary>
    public record OneDriveFileDescriptor : Lornetec.Dms.InputFile.IInputFile
    {
        public OneDriveFileDescriptor(string resourcePath)
        {
            Uri = new Uri(resourcePath);
        }

        public Uri Uri { get; set; }

        public FilePath LocalPath => (FilePath)Uri.LocalPath;

        /// <summary>
        /// The lower-cased source name, a colon and the full Uri string; Equals compares only this
        /// value, so two input files are equal when these strings match exactly.
        /// </summary>
        public string ResourcePath => Source.ToString().ToLowerInvariant() + ":" + Uri.ToString();

        public FileName OriginalFileName => LocalPath.Name;

        public FileSource Source => FileSource.OneDrive;

        public FileName DisplayFileName => OriginalFileName;

        public bool Equals(IInputFile? other)
        {
            return other is not null && ResourcePath == other.ResourcePath;
        }
    }
}
