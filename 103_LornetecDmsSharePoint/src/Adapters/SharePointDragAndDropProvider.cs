#nullable enable

using System;
using System.Collections.Generic;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.NetFramework;

namespace Lornetec.Dms.SharePoint.Adapters
{
    /// <summary>
    /// Provides drag-and-drop handling of SharePoint URLs by converting them to input files.
    /// </summary>
    public class SharePointDragAndDropProvider : IDragAndDropProvider
    {
        private readonly ISharePointService _sharePointService;

        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointDragAndDropProvider"/> class.
        /// </summary>
        /// <param name="sharePointService">The SharePoint service.</param>
        public SharePointDragAndDropProvider(ISharePointService sharePointService)
        {
            // A null service fails at construction rather than later, when a drop is handled and
            // its resolver delegates are read.
            _sharePointService = sharePointService ??
                                throw new ArgumentNullException(nameof(sharePointService));
        }

        /// <inheritdoc/>
        public bool TryCreate(System.Windows.IDataObject dataObject, out IList<IInputFile>? inputFiles)
        {
            // Both resolvers are handed over as method groups bound to the service, so URL parsing
            // stays in the helper while resolution stays in the service.
            return SharePointDragAndDropHelper.TryCreate(dataObject, out inputFiles,
                _sharePointService.ResolveSharepointUrl,
                _sharePointService.ResolveFromListUrlAndItemId);
        }
    }
}
