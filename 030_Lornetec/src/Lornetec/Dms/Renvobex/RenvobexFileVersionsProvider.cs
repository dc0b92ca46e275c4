/*
 * Lists the versions of a DMS document as descriptors by asking a newly created DMS integration
 * for the document's file location and mapping its Versions collection. Results keep the order
 * that collection yields. Any failure is logged and returned as an empty list rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DMSforLegal;
using log4net;

namespace Lornetec.Dms.Renvobex {
    public class RenvobexFileVersionsProvider : IDmsInputFileVersionsProvider<RenvobexFileDescriptor> {

        private static readonly ILog Logger = LogManager.GetLogger(typeof(RenvobexFileVersionsProvider));

        public IEnumerable<RenvobexFileDescriptor> GetVersionsDescending(RenvobexFileDescriptor inputFile) {
            try {
                IDMSIntegration integration = new DMSforLegal.DMSIntegration();
                var fileLocation = integration.MakeFileLocation(inputFile.Url, inputFile.SiteUrl);

                // OfType drops entries that are not IFileLocation. ToList runs the mapping inside
                // the try, so mapping errors are caught too.
                return fileLocation.Versions
                    .OfType<IFileLocation>()
                    .Select(RenvobexFileDescriptor.From)
                    .ToList();

            } catch (Exception error) {
                Logger.Error(error);
            }

            return new List<RenvobexFileDescriptor>();
        }
    }
}
