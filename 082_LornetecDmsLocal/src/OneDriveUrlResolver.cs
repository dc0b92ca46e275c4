/*
 * Recognises consumer OneDrive links and turns them into OneDriveFileDescriptor inputs. CanHandle
 * accepts only absolute http or https URLs whose host ends in one of the listed suffixes or is
 * exactly 1drv.ms. Resolve reuses that check and throws for anything it rejects.
 */
using System;
using System.Linq;
using Lornetec.Dms.InputFile;

namespace Lornetec.Dms.Local
{
    public class OneDriveUrlResolver : IInputResourceIdentifierResolver
    {
        /// <summary>
        /// Each suffix starts with a dot, so a subdomain such as x.docs.live.net matches while a
        /// bare onedrive.com host does not.
        /// </summary>
        private static readonly string[] HostSuffixes =
        {
            ".onedrive.com",
            ".onedrive.live.com",
            ".docs.live.net",
            ".storage.live.com",
            ".files.1drv.com"
        };

        public FileSource Source => FileSource.OneDrive;

        public bool CanHandle(string resourceIdentifier)
        {
            if (string.IsNullOrWhiteSpace(resourceIdentifier))
            {
                return false;
            }

            if (!Uri.TryCreate(resourceIdentifier, UriKind.Absolute, out var uri))
            {
                return false;
            }

            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                return false;
            }

            // Lowercasing lets the ordinal suffix comparison below ignore case.
            var host = uri.Host.ToLowerInvariant();

            if (HostSuffixes.Any(suffix => host.EndsWith(suffix, StringComparison.Ordinal)))
            {
                return true;
            }

            if (host == "1drv.ms")
            {
                return true;
            }

            return false;
        }

        public IInputFile Resolve(string resourceIdentifier)
        {
            if (!CanHandle(resourceIdentifier))
            {
                throw new ArgumentException($"The URL does not appear to be a OneDrive consumer link: \"{resourceIdentifier}\"", nameof(resourceIdentifier));
            }

            return new OneDriveFileDescriptor(resourceIdentifier);
        }
    }
}
