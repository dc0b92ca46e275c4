using System.Windows.Forms;
using Lornetec.Dms.Imanage.Endpoints;
using Lornetec.Utilities.NetStandard.Extensions;
using WPickerData = iManage.Work.Tools.WPickerData;
using iManage.Work.Tools.Host;

namespace Lornetec.Dms.Imanage.Tools
{
    /// <summary>
    /// Saves a local file back to iManage, either as a new document in a folder the user picks or
    /// as a new version of a document the user picks.
    /// </summary>
    internal class FileUploader : WRequesterBase2
    {
        private readonly IWHostSession2 _session;
        

        public FileUploader(IWHostSession2 session) : base(session)
        {
            _session = session;
        }

        public ImanageResponse UploadFile(string path, string fileName)
        {
            if (string.IsNullOrEmpty(path))
            {
                return ImanageResponse.Failure("path is null or empty");
            }

            using var saveToPicker = new WNewProfilePicker2(_session);

            // The picker opens with the given name and a save filter that matches the file's
            // extension.
            saveToPicker.PickerObject.FileNameWithoutExtension = fileName;
            saveToPicker.PickerObject.TypeFilters = new WPickerData.WordSaveTypeFilters
            {
                GetSaveFilter(path)
            };
            saveToPicker.PickerObject.Caption = "Save to";
            saveToPicker.PickerObject.SetAction(new WPickerData.WAction("Save", 100U));

            if (saveToPicker.ShowModal() != DialogResult.OK)
            {
                return ImanageResponse.Cancel();
            }

            var endpoint = new FolderDocumentsEndpoint(saveToPicker.SelectedSession);

            // The profile is read from the picker before the explicit Dispose below, because it,
            // the library and the folder ID all come from the picker.
            var profile = saveToPicker
                .DocumentProfileToJson(saveToPicker.NewDocument)
                .WithLocalFileInfo(path);

            var library = saveToPicker.NewDocument.DocumentLibrary;
            var folder = saveToPicker.SaveLocation.ID;

            saveToPicker.Dispose();

            // The session given to the endpoint is the one chosen in the picker, which may differ
            // from the session this uploader was built with.
            return endpoint.PostDocument(library, folder, profile, path);
        }
        
        public ImanageResponse UploadFileAsNewVersion(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return ImanageResponse.Failure("path is null or empty");
            }
            
            using var filePicker = new WFilePicker2(_session);
            
            filePicker.PickerObject.MultipleSelection = false;

            // Only Cancel stops here; any other result goes on, and a missing selection is then
            // treated as a cancel.
            if (filePicker.ShowModal() == DialogResult.Cancel)
            {
                return ImanageResponse.Cancel();
            }

            if (filePicker.SelectedDocument == null)
            {
                return ImanageResponse.Cancel();
            }

            using var versionPicker = new WNewVersionPicker2(filePicker.SelectedSession, filePicker.SelectedDocument);

            if (versionPicker.ShowModal() != DialogResult.OK)
            {
                return ImanageResponse.Cancel();
            }

            var endpoint = new DocumentEndpoint(filePicker.SelectedSession);
            
            var profile = versionPicker
                .DocumentProfileToJson(versionPicker.NewVersionDocument)
                .WithLocalFileInfo(path);

            return endpoint.PostVersion(versionPicker.OriginalDocument.DocumentLibrary,
                versionPicker.OriginalDocument.DocumentID, profile, path);
        }

        /// <summary>
        /// The extension is matched in lower case with no dot, so "PDF" or ".docx" falls to the
        /// default filter.
        /// </summary>
        private static WPickerData.WSaveTypeFilter GetSaveFilter(string path)
        {
            var pathSplit = PathExtensions.GetExtension(path);

            return pathSplit switch
            {
                "pdf" => new WPickerData.WSaveTypeFilter("ACROBAT", 1U),
                "docx" => new WPickerData.WSaveTypeFilter("WORDX", 1U),
                _ => new WPickerData.WSaveTypeFilter()
            };
        }
    }
}
