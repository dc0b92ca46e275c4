// Stand-in for the Outlook primary interop assembly (Microsoft.Office.Interop.Outlook, not served): the
// COM interfaces, members and enum values the callers use, declared as in the Outlook type library.
// Instances only come from COM where Outlook is installed.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport, Guid("00063001-0000-0000-C000-000000000046")]
    public interface _Application
    {
        object CreateItem(OlItemType ItemType);
        void Quit();
    }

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
        void Display([Optional] object Modal);
    }

    [ComImport, Guid("00063034-0000-0000-C000-000000000046")]
    public interface MailItem : _MailItem
    {
    }

    [ComImport, Guid("0006303C-0000-0000-C000-000000000046")]
    public interface Attachments
    {
        Attachment Add(object Source, [Optional] object Type, [Optional] object Position, [Optional] object DisplayName);
    }

    [ComImport, Guid("00063007-0000-0000-C000-000000000046")]
    public interface Attachment
    {
    }

    [ComImport, Guid("00063005-0000-0000-C000-000000000046")]
    public interface _Inspector
    {
        object WordEditor { get; }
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
