// Stand-in for the DMSforLegal COM interfaces 030 calls (the Renvobex integration library is not
// served). Plain managed interfaces: only the members the callers use.
using System;
using System.Collections;
using System.Runtime.InteropServices.ComTypes;

namespace DMSforLegal
{
    public interface IFileLocation
    {
        string ObjectIdentifier { get; }
        string Name { get; }
        string URL { get; }
        string SiteURL { get; }
        string Version { get; }
        bool SaveTo(string aFilePath);
        DateTime Modified { get; }
        string ModifiedBy { get; }
        string CheckInComment { get; }
        IFileLocations Versions { get; }
        IFileLocation MakeLastVersionFileLocation();
    }

    public interface IFileLocations : IEnumerable
    {
        int Count { get; }
        IFileLocation this[int anIndex] { get; }
    }

    public interface IFolderLocation
    {
        string FolderURL { get; set; }
    }

    public interface IContentType
    {
    }

    public interface IFileDialogSettings
    {
        FileDialogType DialogType { get; set; }
        string Filter { get; set; }
        string InitialFileName { get; set; }
        bool MultiSelect { get; set; }
        IFolderLocation InitialLocation { get; }
    }

    public interface IFileDialogResult
    {
        FileDialogResultType DialogResult { get; }
        IFileLocations FileLocations { get; }
        FileSaveMethod FileSaveMethod { get; }
        string CheckInComment { get; }
    }

    public interface IFileDialog
    {
        IFileDialogResult Show();
    }

    public interface IDMSIntegration
    {
        bool IsConfigured { get; }
        IFileDialogSettings MakeFileDialogSettings();
        IFileDialog MakeFileDialog(IFileDialogSettings aSettings);
        IFileLocation MakeFileLocation(string aURL, string aSiteURL);
        void SaveBinary(IStream aStream, string aURL, string aSiteURL, IContentType aContentType, FileSaveMethod aSaveMethod,
            string aCheckInComment, object aProperties, ShowPropertiesDialogType aShowPropertiesDialog);
    }

    public enum FileDialogType
    {
        fdtOpenWithVersions,
        fdtSaveWithMethod,
    }

    public enum FileDialogResultType
    {
        fdtOK,
        fdtCancel,
    }

    public enum FileSaveMethod
    {
        fsmNewDocument,
        fsmNewVersion,
    }

    public enum ShowPropertiesDialogType
    {
        pdsaShow,
        pdsaShowForEmptyProperties,
        pdsaDontShow
    }
}
