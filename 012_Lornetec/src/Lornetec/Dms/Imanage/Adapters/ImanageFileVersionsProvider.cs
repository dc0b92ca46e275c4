/*
 * Lists the versions of an iManage document newest first, building one descriptor from each entry
 * of the service's version info. When the given descriptor has a local path, it also inserts the
 * caller's local copy into the list. The service result is handled by its type: a failure becomes
 * an InputFileException, a version array is turned into descriptors, and any other result ends in
 * an InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Dms.InputFile;

namespace Lornetec.Dms.Imanage.Adapters;

public class ImanageFileVersionsProvider : IDmsInputFileVersionsProvider<ImanageFileDescriptor>
{
    private readonly IImanageService _imanageService;

    public ImanageFileVersionsProvider(IImanageService imanageService)
    {
        _imanageService = imanageService;
    }

    public IEnumerable<ImanageFileDescriptor> GetVersionsDescending(ImanageFileDescriptor inputFile)
    {
        var responseResult = _imanageService.GetVersionInfo(inputFile);
        switch (responseResult)
        {
            case ImanageFailure result:
                throw new InputFileException(result.ErrorMessage);
            case ImanageSuccess<ImanageVersionInfo[]> { Result: var versions }:
                // Each entry keeps the input's library, document number and tenant, and takes its
                // own name (name plus '.' plus extension), author, edit date and comment; none
                // carries a local path or DmsLink.
                var list = versions.OrderByDescending(v => v.Version)
                                   .Select(version => new ImanageFileDescriptor(
                                        (version.Name + "." + version.Extension).ToWindowsFriendlyFileName(),
                                        inputFile.Library,
                                        inputFile.DocumentNumber,
                                        version.Version,
                                        tenant: inputFile.Tenant,
                                        authorDescriptionText: version.AuthorDescription,
                                        editDateText: version.EditDate,
                                        commentText: version.Comment
                                   ))
                                   .ToList();

                if (inputFile.LocalFilePath != null)
                {
                    // With versions 3, 2, 1 and a local file for version 2, the index is 1, so the
                    // list becomes 3, local 2, 2, 1. An unversioned input, or a version missing
                    // from the list such as 5, gives -1.
                    int latestVersionIndex = inputFile.VersionNumber.HasValue ? list.FindIndex(v => v.VersionNumber == inputFile.VersionNumber) : -1;
                    if (latestVersionIndex < 0)
                    {
                        // Requested version does not exist, probably a local file being edited
                        // Insert the version at the top.
                        list.Insert(0, inputFile);
                    }
                    else
                    {
                        // Requested version already exists; insert the local file just ahead of it.
                        var existingVersion = list[latestVersionIndex];
                        // Copies the listed version's name and metadata but takes the local path
                        // and tenant from the input, so its ResourcePath is the local path.
                        list.Insert(latestVersionIndex,
                            new ImanageFileDescriptor(
                                fileName: existingVersion.OriginalFileName,
                                library: existingVersion.Library,
                                documentNumber: existingVersion.DocumentNumber,
                                versionNumber: existingVersion.VersionNumber,
                                localFilePath: inputFile.LocalFilePath,
                                tenant: inputFile.Tenant,
                                authorDescriptionText: existingVersion.AuthorDescriptionText,
                                editDateText: existingVersion.EditDateText,
                                commentText: existingVersion.CommentText
                            )
                        );
                    }
                }
                return list;
        }

        // Reached only when the service returns neither a failure nor a success that holds a
        // version array.
        throw new InvalidOperationException();
    }
}
