using System;

namespace Lornetec.Utilities.NetStandard.Mail
{
    /// <summary>Tells images embedded in a mail body apart from real attachments.</summary>
    public static class InlineAttachment
    {
        /// <summary>
        /// An attachment is inline when the mail client marked it hidden, or when its content id is
        /// referenced from the HTML body as "cid:&lt;id&gt;".
        /// </summary>
        public static bool IsInline(bool hidden, string contentId, string bodyHtml)
        {
            if (hidden)
            {
                return true;
            }

            if (string.IsNullOrEmpty(contentId) || string.IsNullOrEmpty(bodyHtml))
            {
                return false;
            }

            return bodyHtml.IndexOf("cid:" + contentId.Trim('<', '>'), StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
