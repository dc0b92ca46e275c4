/*
 * Opens the file picker for input type T by resolving IInputFileSelector<T> from the injected
 * container and returning the files it yields.
 */
using System.Collections.Generic;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using log4net;
using Lornetec.Ioc;

namespace Lornetec.CompareTool.InputFile
{
    public class InputFilesSelectorService
    {
        private readonly IocContainer _container;
        private static readonly ILog log = LogManager.GetLogger(typeof(InputFilesSelectorService));

        public InputFilesSelectorService(IocContainer container)
        {
            _container = container;
        }

        public IEnumerable<T> OpenFilesSelector<T>()
            where T : IInputFile
        {
            var selectorType = typeof(IInputFileSelector<>).MakeGenericType(typeof(T));
            dynamic selector = _container.Get(selectorType);
            log.Info(string.Format("Opening file selector: {0}", selector));
            // The call is bound at runtime, so a resolved object without a matching SelectFiles
            // fails here rather than at compile time.
            return selector.SelectFiles();
        }
    }
}
