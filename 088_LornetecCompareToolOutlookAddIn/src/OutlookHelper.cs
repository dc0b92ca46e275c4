/*
 * Saves the comparable, non-inline attachments of a mail to files and hands their paths to the
 * desktop compare tool. SendAttachmentsToDesktop reads the HTML body once through ResolveBodyHtml.
 * It then asks IsInlineAttachment about each attachment, which reads two MAPI properties through
 * GetProperty. Inline and non-comparable files are skipped.
 */
using Lornetec.CompareTool.AddIn.Common;
using Lornetec.Utilities.NetStandard.Mail;
using Microsoft.Office.Interop.Outlook;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Lornetec.CompareTool.OutlookAddIn
{
    class OutlookHelper
    {
        #region Attachment IsInline detection (PR_ATTACHMENT_HIDDEN / PR_ATTACH_CONTENT_ID)
        const string PrAttachmentHidden = "http://schemas.microsoft.com/mapi/proptag/0x7FFE000B";
        const string PrAttachContentId = "http://schemas.microsoft.com/mapi/proptag/0x3712001F";

        /// <summary>
        /// A hidden flag that is missing or not a bool counts as false, and an unreadable content
        /// ID becomes null. Both go with the body HTML to InlineAttachment.IsInline.
        /// </summary>
        static bool IsInlineAttachment(Attachment attach, string bodyHtml)
        {
            var accessor = attach.PropertyAccessor;
            bool hidden = false;
            object hv = GetProperty(accessor, PrAttachmentHidden);
            if (hv is bool) hidden = (bool)hv;
            string contentId = GetProperty(accessor, PrAttachContentId) as string;
            return InlineAttachment.IsInline(hidden, contentId, bodyHtml);
        }

        /// <summary>
        /// Any exception from the accessor, such as for an absent property, is swallowed and
        /// returned as null.
        /// </summary>
        static object GetProperty(PropertyAccessor accessor, string schemaName)
        {
            try { return accessor.GetProperty(schemaName); }
            catch { return null; }
        }

        /// <summary>
        /// Returns on the first element, so only the first attachment's parent is read. An empty
        /// sequence, a non-MailItem parent or an exception gives null.
        /// </summary>
        static string ResolveBodyHtml(IEnumerable attachments)
        {
            foreach (Attachment att in attachments)
            {
                try { return (att.Parent as MailItem)?.HTMLBody; }
                catch { return null; }
            }
            return null;
        }
        #endregion

        public static bool SendAttachmentsToDesktop(IEnumerable attachments, bool run)
        {
            string bodyHtml = ResolveBodyHtml(attachments);
            var list = new List<string>();
            foreach (Attachment attach in attachments)
            {
                if (IsInlineAttachment(attach, bodyHtml))
                    continue;
                if (!ComparableAttachment.IsComparable(attach.FileName))
                    continue;
                // Only the base name passes through ConvertToFilename; the original extension is
                // appended unchanged.
                var filePath = AddInUtils.PreparePathToSaveFile(DesktopCliHelperForAddIns.ConvertToFilename(Path.GetFileNameWithoutExtension(attach.FileName)) + Path.GetExtension(attach.FileName));
                attach.SaveAsFile(filePath);
                list.Add(filePath);
            }
            // False means every attachment was skipped, which callers turn into a
            // nothing-to-compare message.
            if (list.Count == 0)
                return false;
            if (!run)
                DesktopCliHelperForAddIns.OpenDocuments(list);
            else
                DesktopCliHelperForAddIns.OneClickDocuments(list);
            return true;
        }
    }
}
