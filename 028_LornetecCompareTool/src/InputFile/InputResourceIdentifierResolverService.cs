/*
 * Turns a resource identifier string into an input file by choosing among the registered
 * resolvers. Only resolvers whose source is licensed and that claim the identifier are kept, and
 * the first one after ordering by source is used. Every failure reaches the caller as an
 * InputFileException, and the identifier is passed through LinkRedaction.ForLog before it goes
 * into any message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.CompareTool.Activation;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Logging;
using Lornetec.Utilities.NetStandard.Text;
using log4net;

namespace Lornetec.CompareTool.InputFile
{
    public class InputResourceIdentifierResolverService : IInputResourceIdentifierResolverService
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(InputResourceIdentifierResolverService));
        private readonly IEnumerable<IInputResourceIdentifierResolver> resolvers;
        private readonly Func<LicensedFeatures> _licensedFeatures;

        public InputResourceIdentifierResolverService(IEnumerable<IInputResourceIdentifierResolver> resolvers, Func<LicensedFeatures> licensedFeatures)
        {
            this.resolvers = resolvers;
            _licensedFeatures = licensedFeatures;
        }

        /// <exception cref="InputFileException">Resolution or parser loading failed.</exception>
        public IInputFile Resolve(string resourceIdentifier)
        {
            try
            {
                var licensedFeatures = _licensedFeatures();
                // The ascending sort puts all other sources first, OneDrive next and SharePoint
                // last. For example, if a SharePoint resolver and a OneDrive resolver both claim a
                // link, the OneDrive one wins. OrderBy is stable, so ties keep registration order.
                var supportedResolvers = resolvers
                    .Where(l => licensedFeatures.IsFileSourceEnabled(l.Source))
                    .Where(l => l.CanHandle(resourceIdentifier))
                    .OrderBy(l => l.Source switch
                    {
                        FileSource.SharePoint => 2,
                        FileSource.OneDrive => 1,
                        _ => 0
                    })
                    .ToList();

                // One message covers both an unlicensed source and an identifier that no resolver
                // recognizes.
                if (supportedResolvers.Any() == false)
                {
                    throw new InputFileException(
                        string.Format(CultureInfo.CurrentCulture, Culture.Messages.CouldNotLoadResource_DmsMayNeedEnabled_Format, LinkRedaction.ForLog(resourceIdentifier), "{{CONTACT_PLACEHORDER}}"));

                }
                else if (supportedResolvers.Count() > 1)
                {
                    // Ambiguity is only logged, and resolution continues with the first candidate.
                    log.Warn($"More than one resourceIdentifier parser registered for {LogSanitizer.LogFilePath(LinkRedaction.ForLog(resourceIdentifier))}: {supportedResolvers}");
                }

                var resolver = supportedResolvers.First();
                return resolver.Resolve(resourceIdentifier);
            }
            catch (InputFileException)
            {
                // Rethrown as is, so the message above and any InputFileException raised by a
                // resolver are not wrapped a second time.
                throw;
            }
            catch (Exception ex)
            {
                // The user-facing message carries the redacted identifier. The log entry also runs
                // it through LogSanitizer and records the original exception, which is kept as the
                // inner exception of the rethrow.
                var message = string.Format(CultureInfo.CurrentCulture, Culture.Messages.CouldNotLoadResource_Simple_Format, LinkRedaction.ForLog(resourceIdentifier));
                log.Error(string.Format(CultureInfo.CurrentCulture, Culture.Messages.CouldNotLoadResource_Simple_Format, LogSanitizer.LogFilePath(LinkRedaction.ForLog(resourceIdentifier))), ex);
                throw new InputFileException(message, ex);
            }
        }
    }
}
