/*
 * Lists the versions of a DMS input by resolving, from the global IoC container, the versions
 * provider closed over the input's runtime type and calling it through dynamic dispatch.
 */
using System.Collections.Generic;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.Ioc;
using log4net;

namespace Lornetec.CompareTool.InputFile
{
    public class InputFileVersionsService
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(InputFileVersionsService));

        public virtual IEnumerable<IDmsInputFile> GetVersionsDescending(IDmsInputFile inputFile)
        {
            var providerType = typeof(IDmsInputFileVersionsProvider<>).MakeGenericType(inputFile.GetType());
            dynamic versionsProvider = IocContainer.Instance.Get(providerType);
            log.Info(string.Format("Getting versions for {0} using {1}", inputFile, versionsProvider));
            // Casting to dynamic binds the call to the provider's method for the concrete input
            // type.
            return versionsProvider.GetVersionsDescending((dynamic)inputFile);
        }
    }
}
