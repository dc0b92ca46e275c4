/*
 * Builds one file descriptor per version of a NetDocuments document, each a copy of the input
 * descriptor with that version's details filled in. GetVersionsDescending blocks on the async
 * version-list call and maps each entry through MakeFileWithVersion. A null list becomes an empty
 * sequence. An input that already has a local path is put first.
 */
using System.Collections.Generic;
using System.Linq;

using Lornetec.Dms;
using Lornetec.Dms.NetDocuments.Api;
using Lornetec.Dms.NetDocuments.Models;

using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Enums;
using Lornetec.Utilities.NetStandard.Files;


namespace Lornetec.Dms.NetDocuments.Adapters
{
    public class NetDocsFileVersionsProvider
        : IDmsInputFileVersionsProvider<NetDocsFileDescriptor>
    {
        private readonly NetDocsApiV1Documents _netDocsApi;


        public NetDocsFileVersionsProvider(NetDocsApiV1Documents netDocsApi)
        {
            _netDocsApi = netDocsApi;
        }


        public IEnumerable<NetDocsFileDescriptor> GetVersionsDescending(
            NetDocsFileDescriptor inputFile
        )
        {
            // The Select is lazy, so MakeFileWithVersion runs only when the caller enumerates the
            // result.
            var versions = _netDocsApi
                .GetDocumentVersionListAsync(inputFile.DocumentId).GetAwaiter().GetResult()
                ?.Select(version => MakeFileWithVersion(inputFile, version))
                ?? Enumerable.Empty<NetDocsFileDescriptor>();

            // If the input file is already downloaded (i.e. are refreshing)
            // then include it rather than re-downloading the current version
            if (inputFile.LocalFilePath != null)
                versions = new[] { inputFile }.Concat(versions);

            return versions;
        }


        private static NetDocsFileDescriptor MakeFileWithVersion(
            NetDocsFileDescriptor file,
            NetDocsDocumentVersion version
        )
        {
            // Parsing ignores case, so "DOCX" and "docx" give the same FileExtension.
            var fileExtension = version.Extension
                .ParseDefined<FileExtension>(ignoreCase: true);

            // The "o" format gives a round-trip ISO 8601 timestamp, for example
            // 2020-01-02T03:04:05.0000000+00:00.
            return file.With(
                versionNumber: version.Number,
                extension: fileExtension,
                version.VersionReal,
                modifiedDateText: version.Modified.ToString("o"),
                modifiedByText: version.ModifiedBy,
                descriptionText: version.Description
            );
        }
    }
}
