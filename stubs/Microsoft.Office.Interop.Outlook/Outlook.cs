// Stand-in for the Outlook primary interop assembly (Microsoft.Office.Interop.Outlook, not served): the
// COM interfaces, members and enum values the callers use, declared as in the Outlook type library.
// Instances only come from COM where Outlook is installed.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport, Guid("00063001-0000-0000-C000-000000000046")]
    public interface _Application
    {
        object CreateItem(OlItemType ItemType);
        void Quit();
        Explorer ActiveExplorer();
    }

    /// <summary>
    /// Unlike the Outlook interop assembly, whose Application interface carries a CoClass attribute
    /// so that new Application() starts Outlook, this stub has no CoClass, so the interface cannot
    /// be created with new.
    /// </summary>
    [ComImport, Guid("00063001-0000-0000-C000-000000000046")]
    public interface Application : _Application
    {
    }

    [ComImport, Guid("00063034-0000-0000-C000-000000000046")]
    public interface _MailItem
    {
        string To { get; set; }
        string Subject { get; set; }
        OlBodyFormat BodyFormat { get; set; }
        string HTMLBody { get; set; }
        Attachments Attachments { get; }
        Inspector GetInspector { get; }
        bool Sent { get; }
        void Display([Optional] object Modal);
    }

    [ComImport, Guid("00063034-0000-0000-C000-000000000046")]
    public interface MailItem : _MailItem
    {
    }

    [ComImport, Guid("0006303C-0000-0000-C000-000000000046")]
    public interface Attachments : IEnumerable
    {
        int Count { get; }
        Attachment Add(object Source, [Optional] object Type, [Optional] object Position, [Optional] object DisplayName);
    }

    [ComImport, Guid("00063007-0000-0000-C000-000000000046")]
    public interface Attachment
    {
        object Parent { get; }
        string FileName { get; }
        PropertyAccessor PropertyAccessor { get; }
        void SaveAsFile(string Path);
    }

    [ComImport, Guid("0006302D-0000-0000-C000-000000000046")]
    public interface PropertyAccessor
    {
        object GetProperty(string SchemaName);
    }

    [ComImport, Guid("000630F3-0000-0000-C000-000000000046")]
    public interface AttachmentSelection : IEnumerable
    {
        int Count { get; }
    }

    [ComImport, Guid("00063087-0000-0000-C000-000000000046")]
    public interface Selection : IEnumerable
    {
        int Count { get; }
        object this[object Index] { get; }
    }

    [ComImport, Guid("00063003-0000-0000-C000-000000000046")]
    public interface _Explorer
    {
        Selection Selection { get; }
        AttachmentSelection AttachmentSelection { get; }
    }

    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();

    [ComImport, Guid("0006304F-0000-0000-C000-000000000046")]
    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
    }

    [ComImport, Guid("00063003-0000-0000-C000-000000000046")]
    public interface Explorer : _Explorer, ExplorerEvents_10_Event
    {
    }

    [ComImport, Guid("00063005-0000-0000-C000-000000000046")]
    public interface _Inspector
    {
        object WordEditor { get; }
        object CurrentItem { get; }
        AttachmentSelection AttachmentSelection { get; }
        bool IsWordMail();
        void Activate();
    }

    [ComImport, Guid("00063005-0000-0000-C000-000000000046")]
    public interface Inspector : _Inspector
    {
    }

    public enum OlItemType { olMailItem = 0 }

    public enum OlBodyFormat { olFormatUnspecified = 0, olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }

    public enum OlAttachmentType { olByValue = 1, olByReference = 4, olEmbeddeditem = 5, olOLE = 6 }
}
