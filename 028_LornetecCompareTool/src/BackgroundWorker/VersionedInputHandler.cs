/*
 * Picks which versions of a document-managed file to compare. GetInputFiles resolves the
 * identifier, requires the result to be an IDmsInputFile with at least one version, and loads its
 * versions newest first. The mode then selects the files to return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.InputFile;
using Lornetec.Dms.InputFile;
using Newtonsoft.Json;

namespace Lornetec.CompareTool.BackgroundWorker
{
    public class VersionedInputHandler : IVersionedInputHandler
    {
        private readonly InputFileVersionsService _inputFileVersionsService;
        private readonly IInputResourceIdentifierResolverService _inputResourceIdentifierResolverService;

        public VersionedInputHandler(IInputResourceIdentifierResolverService inputResourceIdentifierResolverService,
                                     InputFileVersionsService inputFileVersionsService)
        {
            _inputResourceIdentifierResolverService = inputResourceIdentifierResolverService;
            _inputFileVersionsService = inputFileVersionsService;
        }

        public IList<IInputFile> GetInputFiles(string resourceIdentifier, CompareVersionsMode mode)
        {
            var inputFile = _inputResourceIdentifierResolverService.Resolve(resourceIdentifier);
            if (inputFile == null)
                throw new InvalidOperationException("could not parse resource identifier");
            var inputFileVersions = _inputFileVersionsService.GetVersionsDescending((IDmsInputFile)inputFile).ToList();
            var currentVersion = inputFileVersions[0];
            switch (mode)
            {
                case CompareVersionsMode.Current:
                    // With a single version there is nothing to compare, so only the resolved file
                    // is returned. If the resolved file is the newest version, it is compared with
                    // an earlier one; otherwise the resolved, older file is compared with the
                    // newest.
                    if (inputFileVersions.Count < 2)
                        return new List<IInputFile>
                               {
                                   inputFile
                               };

                    return currentVersion.ResourcePath == inputFile.ResourcePath
                        ? new List<IInputFile>
                          {
                              GetPreviousVersion(inputFileVersions),
                              currentVersion
                          }
                        : new List<IInputFile>
                          {
                              inputFile,
                              currentVersion
                          };
                case CompareVersionsMode.All:
                    // Exactly two versions are returned older first; any other count returns every
                    // version in newest-first order.
                    if (inputFileVersions.Count == 2)
                        return new List<IInputFile>
                               {
                                   GetPreviousVersion(inputFileVersions),
                                   currentVersion
                               };

                    return inputFileVersions.ToList<IInputFile>();
            }

            throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
        }

        private static IInputFile GetPreviousVersion(List<IDmsInputFile> versions)
        {
            if (FeatureConfigurationRegistry.DmsVersionSelectionStrategy.Value ==
                DmsVersionSelectionStrategy.Sequential)
            {
                return versions[1];
            }

            // Outside the Sequential strategy, the newest version with a different major version
            // is chosen, falling back to the second newest. For majors [3, 3, 2] the third entry
            // is chosen; for [3, 3] it is the second.
            var currentVersionMajor = versions[0].MajorVersion;
            return versions.FirstOrDefault(f => f.MajorVersion != currentVersionMajor) ?? versions[1];
        }
    }
}
