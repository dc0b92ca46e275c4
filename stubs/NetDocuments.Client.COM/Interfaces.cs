// Stand-in for the NetDocuments.Client.COM.Interfaces the NetDocuments integration calls (the
// NetDocuments client's COM library is not served). Results carry ExtensibilityResult as an int, as
// the COM library does. Only the members the callers use are declared.
using System;
using System.Collections;
using NetDocuments.Client.COM.Models;

namespace NetDocuments.Client.COM.Interfaces
{
    public interface IAuthorizationContext
    {
        string CurrentHostName { get; }
        void Login(string title, string clientId, string clientSecret, int? parentWindowHandle, bool raiseEvent);
        ILoginResult CheckResult();
    }

    public interface ILoginResult
    {
        bool ResultReady { get; }
        int Result { get; }
        string LoginId { get; }
        string UserName { get; }
        string AccessToken { get; }
        DateTime ExpirationDate { get; }
    }

    public interface ILoginEventArg
    {
        int Result { get; }
        string LoginId { get; }
        string UserName { get; }
        DateTime ExpirationDate { get; }
    }

    public interface ILogoutEventArg
    {
    }

    public interface IDocumentInfo
    {
        string Cabinet { get; }
        string CreatedBy { get; }
        string FileName { get; }
        string Identifier { get; }
        DateTime LastModified { get; }
        int Version { get; }
        bool IsOfficialVersion { get; }
    }

    public interface IDocumentInfo3 : IDocumentInfo
    {
        string VersionLabel { get; }
    }

    public interface IDocumentInfoCollection : IEnumerable
    {
        int Count { get; }
        IDocumentInfo this[int index] { get; }
    }

    public interface IProfileAttributesCollection : IEnumerable
    {
        int Count { get; }
    }

    public interface IOpenResult
    {
        IDocumentInfo DocumentInfo { get; }
    }

    /// <summary>The open dialog's picks, one <see cref="IOpenResult"/> each.</summary>
    public interface IOpenResultCollection : IEnumerable
    {
        bool ResultsReady { get; }
    }

    public interface ISelectResult
    {
        bool ResultReady { get; }
        int Result { get; }
        IDocumentInfoCollection SelectedDocuments { get; }
    }

    public interface IDocumentOpenDialog
    {
        void SetAuthorizationContext(IAuthorizationContext context);
        void Open(string navigationPath, string fileTypes, bool showBrowseLocal, bool allowMultiSelection, int? parentWindowHandle, bool raiseEvent, bool doNotShowActivity);
        IOpenResultCollection CheckResult();
        void Select(string dialogTitle, string selectButtonCaption, string fileTypes, bool supportMultiSelection, int? parentWindowHandle, bool raiseEvent, bool doNotShowActivity);
        ISelectResult CheckSelectResult();
        void OpenAsReadonly(string navigationPath, string dialogTitle, string fileTypes, bool showBrowseLocal, bool allowMultiSelection, int? parentWindowHandle, bool raiseEvent, bool doNotShowActivity);
    }

    public interface ISaveResult
    {
        bool ResultReady { get; }
        int Result { get; }
        string OriginalFileName { get; }
        string SavedFileName { get; }
        IDocumentInfo DocumentInfo { get; }
    }

    public interface IDocumentSaveDialog
    {
        void SetAuthorizationContext(IAuthorizationContext context);
        void SaveAs(string fullFilePath, string supportedExtensions, string selectedExtension, string initialNavigationPath, string cabinetId,
            IProfileAttributesCollection attributes, string documentName, bool checkin, bool makeOfficial, string descr, object parentWindowHandle,
            bool useCustomSaveTargetSelectedLogic, bool showBrowseLocal, bool raiseEvent);
        ISaveResult CheckResult();
    }

    public interface IProcessDocumentEventArg
    {
        int Result { get; }
        string FilePath { get; }
        IDocumentInfo DocumentInfo { get; }
    }

    public interface ISelectEventArg
    {
        int Result { get; }
        IDocumentInfoCollection SelectedDocuments { get; }
    }

    public interface IDownloadEventArg
    {
        int Result { get; }
        string FilePath { get; }
        IDocumentInfo DocumentInfo { get; }
    }

    public interface ISaveEventArg
    {
        int Result { get; }
        string OriginalFileName { get; }
        string SavedFileName { get; }
        IDocumentInfo DocumentInfo { get; }
    }

    public interface ICheckInEventArg
    {
        int Result { get; }
    }

    public interface ICheckInResult
    {
        int Result { get; }
    }

    public interface IEditProfileEventArg
    {
        int Result { get; }
        string DocumentId { get; }
        IProfileAttributesCollection ProfileAttributes { get; }
    }

    public interface IDocumentImportedEventArg
    {
        int Result { get; }
        string LocalFileName { get; }
        ImportDocumentRequest ImportRequest { get; }
    }

    public interface IDocumentsImportFinishedEventArg
    {
        int Result { get; }
        object ImportResult { get; }
    }

    public interface IDocumentNewVersionUploadFinishedEventArg
    {
        int Result { get; }
        object DocumentNewVersionUploadRequest { get; }
    }

    public interface IDocumentsNewVersionUploadFinishedEventArg
    {
        int Result { get; }
        object DocumentsNewVersionUploadResultCollection { get; }
    }

    public interface IGetDocumentInfoResult2
    {
        int Result { get; }
        IDocumentInfo3 DocumentInfo { get; }
    }

    public interface IExtensibilityService3
    {
        void SetAuthorizationContext(IAuthorizationContext context);
        IGetDocumentInfoResult2 GetDocumentInfo2(string fullFileName);
        void Download(string localFolderPath, string docId, object version, bool raiseEvent);
    }

    public interface IExtensibilityService6 : IExtensibilityService3
    {
        void Import(ImportDocumentsRequestCollection request);
        void Checkin2(string fileName, bool uploadChanges, bool raiseEvent, bool addToRecent, bool deleteLocal);
        ICheckInResult CheckCheckIn2Result();
    }

    public interface IEchoingDataService
    {
        NdDocumentInfo GetDocumentInfo(string fullFileNamePath);
    }

    public interface IConnectionModeChanged
    {
        bool IsNdOfficeInOfflinemode();
    }

    public interface IConnectionModeChangedEventArg
    {
        bool IsInOfflineMode { get; }
    }

    public interface IContainerSelectionResult
    {
        bool ResultReady { get; }
        int Result { get; }
        string CabinetId { get; }
        string ContainerId { get; }
        string ContainerPath { get; }
        IProfileAttributesCollection ProfileAttributes { get; }
    }

    public interface IContainersDialog2
    {
        void SetAuthorizationContext(IAuthorizationContext context);
        void ShowExtendedContainerSelectionDialog(string dialogTitle, string selBtnCaption, string initNameToSave,
            IProfileAttributesCollection initProfileAttributes, bool dialogOnTop, bool showSubscribeBox, string initCabinetId,
            string initContainerId, bool showFilingParentSelectCheckbox, object parentWindowHandle, bool showMakeDefaultCheckbox);
        IContainerSelectionResult CheckExtendedContainerSelectionDialogResult();
    }

    public interface IDocumentAttachmentInfo
    {
        string AttachmentType { get; }
        string DocumentId { get; }
        string Name { get; }
        string Description { get; }
    }

    public interface ISaveAttachmentInfo
    {
        string AttachmentType { get; set; }
        string Description { get; set; }
        string DocumentId { get; set; }
        string Extension { get; set; }
        string Name { get; set; }
    }

    public interface IAttachmentOperationResult
    {
        bool ResultReady { get; }
        int Result { get; }
        IDocumentAttachmentInfo AttachmentInfo { get; }
    }

    public interface IAttachmentOperationResultEventArg
    {
        int Result { get; }
        IDocumentAttachmentInfo AttachmentInfo { get; }
    }

    public interface ISaveAttachmentDialog
    {
        void SetAuthorizationContext(IAuthorizationContext context);
        void ShowSaveAttachmentDialog(string attachmentType, string originalFilePath, string revisedFilePath, string supportedExtensions,
            string initialFileName, string initialExtension, string initialDescription, string dialogTitle, string mainButtonCaption,
            int? parentWindowHandler, bool raiseEvent);
        IAttachmentOperationResult CheckShowSaveAttachmentOperationResult();
        void UploadAttachment(ISaveAttachmentInfo attachmentInfo, string attachmentFilePath, bool raiseEvent);
        IAttachmentOperationResult CheckUploadAttachmentOperationResult();
    }
}
