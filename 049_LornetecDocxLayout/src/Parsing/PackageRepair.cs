using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml;

namespace Lornetec.Docx.Layout.Parsing
{
    /// <summary>
    /// Repairs an OPC package before it is handed to the Open XML SDK. An internal relationship whose target part is missing from the
    /// package is deleted. The input is always copied into a writable buffer, so the repair never touches the caller's data. A package
    /// without such relationships, or one that the repair cannot open, is returned as an unchanged copy.
    /// </summary>
    internal static class PackageRepair
    {
        private static readonly Uri PackageRootUri = new("/", UriKind.Relative);

        /// <summary>
        /// The file handle is released once its bytes are copied, so the returned stream does not
        /// depend on the file staying open.
        /// </summary>
        public static MemoryStream Repair(string path)
        {
            using var source = File.OpenRead(path);
            return Repair(source);
        }

        public static MemoryStream Repair(Stream source)
        {
            ArgumentNullException.ThrowIfNull(source);
            var buffer = new MemoryStream();
            // A seekable stream is read from its start whatever the caller left its position at. A
            // non-seekable stream is copied from wherever it currently is.
            if (source.CanSeek)
            {
                source.Position = 0;
            }
            source.CopyTo(buffer);

            // Rewriting happens only when the read-only scan finds something to remove. Otherwise
            // the copied bytes go back exactly as read.
            return HasDanglingRelationship(buffer) ? RepairPackage(buffer) : CleanScan(buffer);
        }

        // A package without dangling relationships is returned untouched, rewound to its start.
        private static MemoryStream CleanScan(MemoryStream buffer)
        {
            buffer.Position = 0;
            return buffer;
        }

        /// <summary>
        /// Any exception in the filter list counts as "nothing dangling", so an unreadable package
        /// takes the unchanged path.
        /// </summary>
        private static bool HasDanglingRelationship(MemoryStream bytes)
        {
            // The scan reads a read-only view over the buffer's bytes, so opening the package
            // cannot rewrite the buffer being inspected.
            try
            {
                using MemoryStream view = new(bytes.GetBuffer(), 0, (int)bytes.Length, writable: false, publiclyVisible: false);
                using Package package = Package.Open(view, FileMode.Open, FileAccess.Read);
                foreach ((Uri sourceUri, PackageRelationshipCollection relationships) in RelationshipsBySource(package))
                {
                    foreach (PackageRelationship relationship in relationships)
                    {
                        if (IsDanglingInternal(package, sourceUri, relationship))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception exception) when (exception is FileFormatException or IOException or InvalidOperationException
                or UnauthorizedAccessException or UriFormatException or XmlException)
            {
                // A package that cannot be scanned is passed on unchanged.
            }

            return false;
        }

        private static MemoryStream RepairPackage(MemoryStream bytes)
        {
            // This snapshot is taken before the package is opened for writing, because a failed
            // open or save can leave the buffer partly rewritten.
            byte[] original = bytes.ToArray();
            bytes.Position = 0;
            try
            {
                // Disposing the package at the end of this block writes the changes back into the
                // buffer. That is why the rewind comes after the block.
                using var package = Package.Open(bytes, FileMode.Open, FileAccess.ReadWrite);
                DetachRepairableRelationships(package);
            }
            catch (Exception exception) when (exception is FileFormatException or IOException or InvalidOperationException
                or UnauthorizedAccessException or UriFormatException or XmlException)
            {
                // Leave a package the repair cannot open for the Open XML SDK to reject with its own diagnostic.
                return new MemoryStream(original);
            }

            bytes.Position = 0;
            return bytes;
        }

        private static void DetachRepairableRelationships(Package package)
        {
            foreach ((Uri sourceUri, PackageRelationshipCollection relationships, Action<string> deleteRelationship) in SourcesOfRelationships(package))
            {
                // The ids are collected first and deleted afterwards, so the relationship
                // collection is not changed while it is being enumerated.
                var danglingIds = new List<string>();
                foreach (PackageRelationship relationship in relationships)
                {
                    if (IsDanglingInternal(package, sourceUri, relationship))
                    {
                        danglingIds.Add(relationship.Id);
                    }
                }

                foreach (string id in danglingIds)
                {
                    deleteRelationship(id);
                }
            }
        }

        // An internal relationship whose target, resolved against its source, names no part in the package.
        private static bool IsDanglingInternal(Package package, Uri sourceUri, PackageRelationship relationship)
        {
            // External targets are addresses outside the package, so they can never name a missing
            // part.
            if (relationship.TargetMode != TargetMode.Internal)
            {
                return false;
            }

            // A relative target resolves against its source part. For example, "media/a.png" from
            // "/word/document.xml" gives "/word/media/a.png", and root relationships resolve
            // against "/".
            Uri resolvedTarget = PackUriHelper.ResolvePartUri(sourceUri, relationship.TargetUri);
            return !package.PartExists(resolvedTarget);
        }

        private static IEnumerable<(Uri SourceUri, PackageRelationshipCollection Relationships)> RelationshipsBySource(Package package)
        {
            yield return (PackageRootUri, package.GetRelationships());
            foreach (PackagePart part in ContentParts(package))
            {
                yield return (part.Uri, part.GetRelationships());
            }
        }

        private static IEnumerable<(Uri SourceUri, PackageRelationshipCollection Relationships, Action<string> DeleteRelationship)> SourcesOfRelationships(
            Package package)
        {
            yield return (PackageRootUri, package.GetRelationships(), package.DeleteRelationship);
            foreach (PackagePart part in ContentParts(package))
            {
                yield return (part.Uri, part.GetRelationships(), part.DeleteRelationship);
            }
        }

        private static IEnumerable<PackagePart> ContentParts(Package package)
        {
            // Relationship parts cannot carry relationships of their own, and asking one for them
            // throws, so they are skipped as sources.
            return package.GetParts().Where(part => !PackUriHelper.IsRelationshipPartUri(part.Uri));
        }
    }
}
