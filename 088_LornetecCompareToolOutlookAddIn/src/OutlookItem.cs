using System.Reflection;
using Microsoft.Office.Interop.Outlook;

namespace Lornetec.CompareTool.OutlookAddIn
{
    /// <summary>
    /// Wraps any item from an Outlook selection (mail, meeting, task, ...) so callers can reach it as a
    /// mail item, or read its attachments whatever its item type.
    /// </summary>
    class OutlookItem
    {
        private readonly object m_Item;

        public OutlookItem(object item)
        {
            m_Item = item;
        }

        /// <summary>
        /// The item as a mail item, or null when it is another kind of item.
        /// </summary>
        public MailItem MailItem => m_Item as MailItem;

        /// <summary>
        /// The item's attachments; null when the item has no Attachments property or it cannot be read.
        /// </summary>
        public Attachments Attachments
        {
            get
            {
                if (m_Item is MailItem mail)
                    return mail.Attachments;

                // Other item types (appointments, posts, tasks, ...) share no interface, so the
                // property is read late-bound.
                try
                {
                    return m_Item?.GetType().InvokeMember("Attachments", BindingFlags.GetProperty, null, m_Item, null) as Attachments;
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
