using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Utilities.NetStandard.Comparers;
using iManage.Work.Tools.Host;

namespace Lornetec.Dms.Imanage.Tools
{
    /// <summary>
    /// Wraps the iManage file picker and turns what the user picks into file descriptors; every
    /// dialog path other than a confirmed pick comes back as Cancel, not Failure.
    /// </summary>
    internal class FileSelector
    {
        private readonly IWHostSession2 _session;

        public FileSelector(IWHostSession2 session)
        {
            _session = session;
        }

        public ImanageResponse<ImanageFileDescriptor> SelectFile()
        {
            using var filePicker = new WFilePicker2(_session);

            if (filePicker.ShowModal() != DialogResult.OK)
            {
                return ImanageResponse.Cancel<ImanageFileDescriptor>();
            }

            if (filePicker.SelectedDocument == null)
            {
                return ImanageResponse.Cancel<ImanageFileDescriptor>();
            }

            var selectedFileDescriptor = ImanageFileDescriptor.FromIwDocumentProfile(filePicker.SelectedDocument);

            return ImanageResponse.Success(selectedFileDescriptor);
        }

        public ImanageResponse<IEnumerable<ImanageFileDescriptor>> SelectFiles()
        {
            using var filePicker = new WFilePicker2(_session);

            // With both flags set the picker can return several documents or several versions of
            // one document, so either SelectedDocument or SelectedDocuments may be filled.
            filePicker.PickerObject.MultipleSelection = true;
            filePicker.PickerObject.MultipleVersionSelection = true;

            if (filePicker.ShowModal() != DialogResult.OK)
            {
                return ImanageResponse.Cancel<IEnumerable<ImanageFileDescriptor>>();
            }

            if (filePicker.SelectedDocument == null && filePicker.SelectedDocuments == null)
            {
                return ImanageResponse.Cancel<IEnumerable<ImanageFileDescriptor>>();
            }

            // A single pick takes priority, even when SelectedDocuments is also non-null.
            if (filePicker.SelectedDocument != null)
            {
                var singleSelection = ImanageFileDescriptor.FromIwDocumentProfile(filePicker.SelectedDocument);

                return ImanageResponse.Success<IEnumerable<ImanageFileDescriptor>>(new[] {singleSelection});
            }

            var multipleSelection = ImanageFileDescriptor.FromIwDocumentProfiles(filePicker.SelectedDocuments);

            // When every pick shares one document ID they are versions of one document, so they
            // are ordered by version with a semi-numeric comparison; mixed documents keep the
            // picker's order.
            if (multipleSelection.Select(d => d.DocumentId).Distinct().Count() == 1)
            {
                return ImanageResponse.Success(multipleSelection
                    .OrderBy(d => d.Version, new SemiNumericComparer())
                    .AsEnumerable());
            }

            return ImanageResponse.Success(multipleSelection.AsEnumerable());
        }
    }
}
