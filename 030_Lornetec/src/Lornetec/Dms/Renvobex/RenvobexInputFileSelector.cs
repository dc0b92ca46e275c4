/*
 * Supplies the user's chosen DMS documents by passing file selection entirely to the shared
 * service.
 */
using System.Collections.Generic;
using Lornetec.Dms.InputFile;

namespace Lornetec.Dms.Renvobex {
    public class RenvobexInputFileSelector : IInputFileSelector<RenvobexFileDescriptor> {

        private readonly RenvobexService _renvobexService;

        public RenvobexInputFileSelector(RenvobexService renvobexService) {
            _renvobexService = renvobexService;
        }

        public IEnumerable<RenvobexFileDescriptor> SelectFiles() {
            return _renvobexService.SelectFiles();
        }
    }
}
