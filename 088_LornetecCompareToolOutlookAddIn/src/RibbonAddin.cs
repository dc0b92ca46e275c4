/*
 * Supplies Outlook's ribbon markup and the handlers for its buttons. GetCustomUI picks an embedded
 * XML resource by ribbon ID, and Ribbon_Load stores the ribbon object on ThisAddIn. The visibility
 * handlers decide from the window context whether the Lornetec tab shows. The click handlers
 * branch on control.Context, which is an Inspector, an Explorer or an AttachmentSelection. They
 * either send the text selected in the mail's Word editor, or pass attachments to
 * OutlookHelper.SendAttachmentsToDesktop. When there is nothing usable, they show a message box.
 */
using Microsoft.Office.Core;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Lornetec.CompareTool.AddIn.Common;
using Application = System.Windows.Forms.Application;
using MessageBox = System.Windows.Forms.MessageBox;
using Word = Microsoft.Office.Interop.Word;

namespace Lornetec.CompareTool.OutlookAddIn
{
    /// <summary>
    /// Class containing ribbon buttons event handling
    /// Must be given to ThisAddIn.CreateRibbonExtensibilityObject()
    /// </summary>
    [ComVisible(true)]
    public class RibbonAddin : IRibbonExtensibility
    {
        #region IRibbonExtensibility Members
        /// <summary>
        /// Supportive resource for setting ribbon icon
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public Bitmap GetLornetecImage(IRibbonControl control)
        {
            return Properties.Resources.outlook_app_icon_48x48;
        }

        public string GetCustomUI(string ribbonId)
        {
            // Explorer and read windows share Explorer.xml and compose windows get Compose.xml.
            // Any other ribbon ID receives an empty string, so no markup is supplied for it.
            switch (ribbonId)
            {
                case "Microsoft.Outlook.Explorer":
                case "Microsoft.Outlook.Mail.Read":
                    return GetResourceText("Lornetec.CompareTool.OutlookAddIn.Explorer.xml");

                case "Microsoft.Outlook.Mail.Compose":
                    return GetResourceText("Lornetec.CompareTool.OutlookAddIn.Compose.xml");

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resource names are matched with an ordinal, case-insensitive comparison, and the first
        /// match's full text is returned. The using block disposes the reader and, with it, the
        /// resource stream. No match, or a null stream, yields an empty string.
        /// </summary>
        public static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    Stream resourceStream = asm.GetManifestResourceStream(resourceNames[i]);
                    if (resourceStream != null)
                    {
                        using (StreamReader resourceReader = new StreamReader(resourceStream))
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Function run on loading the add-in UI
        /// </summary>
        /// <param name="ribbonUi"></param>
        public void Ribbon_Load(IRibbonUI ribbonUi)
        {
            // The ribbon object is kept in a static field of ThisAddIn rather than on this
            // instance.
            ThisAddIn.m_Ribbon = ribbonUi;
        }

        /// <summary>
        /// Function to determine whenever to show or hide the Lornetec tab
        /// Lornetec tab must be visible only if the message item is sent
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public bool LornetecTab_GetVisible(IRibbonControl control)
        {
            switch (control.Context)
            {
                // Explorer selection changed
                // Outlook.Explorer is received
                case Explorer explorer:
                    Selection explorerSelection = explorer.Selection;

                    // Outlook's Selection is 1-based. With zero or several selected items the tab
                    // is hidden, and index 1 is read only when exactly one item is selected.
                    if (explorerSelection.Count != 1)
                        return false;

                    MailItem explorerMailItem = explorerSelection[1] as MailItem;

                    if (explorerMailItem == null)
                        return false;

                    // Only a sent mail shows the tab; drafts and non-mail items hide it.
                    return explorerMailItem.Sent;

                // Read mail in inspector was changed
                // Outlook.Inspector is received
                case Inspector inspector:
                    var inspectorMailItem = inspector.CurrentItem as MailItem;

                    if (inspectorMailItem == null)
                        return false;

                    return inspectorMailItem.Sent;

                // No data...
                default:
                    // Any other context, including none, leaves the tab visible.
                    return true;
            }
        }

        /// <summary>
        /// Unlike LornetecTab_GetVisible, this checks only Inspector contexts. Explorers and every
        /// other context always return true.
        /// </summary>
        public bool LornetecTabInspector_GetVisible(IRibbonControl control)
        {
            // In case of Inspector
            if (!(control.Context is Inspector inspector))
                return true;

            // We cannot compare drafts because attaches are hidden until sent
            return inspector.CurrentItem is MailItem mail && mail.Sent;
        }

        public void OnLornetecCompareTextButtonClick(IRibbonControl control)
        {
            switch (control.Context)
            {
                // Inspector.CurrentItem for a selected text (with Word as editor)
                case Inspector insp:
                    // A non-mail item in the inspector does nothing and shows no message.
                    if (insp.CurrentItem is MailItem mail)
                    {
                        string selectedText = GetSelectedTextFromMailItem(mail);

                        if (DesktopCliHelperForAddIns.IsSelectedTextValid(selectedText))
                        {
                            DesktopCliHelperForAddIns.SendTextToDesktop(selectedText);
                        }
                        else
                        {
                            MessageBox.Show("Please select text to compare", "Lornetec", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    break;

                // Explorer.Selection.Item for a selected mail item (text editor is Rich Text)
                case Explorer exp:
                    // With zero or several selected items the click does nothing. OutlookItem
                    // wraps the dynamic selection, and a null MailItem from it also ends silently.
                    if (exp.Selection.Count == 1)
                    {
                        // try to read selected mail
                        dynamic selectedItem = exp.Selection[1];
                        OutlookItem item = new OutlookItem(selectedItem);

                        if (item.MailItem != null)
                        {
                            string selectedText = GetSelectedTextFromMailItem(item.MailItem);

                            if (DesktopCliHelperForAddIns.IsSelectedTextValid(selectedText))
                            {
                                DesktopCliHelperForAddIns.SendTextToDesktop(selectedText);
                            }
                            else
                            {
                                MessageBox.Show("Please select text to compare", "Lornetec", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                    }
                    break;

                default:
                    // Any context that is neither an Inspector nor an Explorer falls back to
                    // opening an empty window.
                    DesktopCliHelperForAddIns.OpenEmptyWindow();
                    break;
            }
        }

        /// <summary>
        /// The two attachment buttons differ only in the run flag. False makes OutlookHelper call
        /// OpenDocuments, and true makes it call OneClickDocuments.
        /// </summary>
        public void OnLornetecCompareAttachmentButtonClick(IRibbonControl control)
        {
            CompareCore(control);
        }

        public void OnLornetec1ClickCompareAttachmentButtonClick(IRibbonControl control)
        {
            CompareCore(control, true);
        }

        private static void ShowNothingToCompare()
        {
            MessageBox.Show(
                "There is nothing here that Lornetec can compare",
                "Lornetec",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information
            );
        }

        /// <summary>
        /// An explicit attachment selection is preferred over the whole mail's attachments. In
        /// every branch, a false result from SendAttachmentsToDesktop means all attachments were
        /// inline or not comparable, which shows ShowNothingToCompare.
        /// </summary>
        private static void CompareCore(IRibbonControl control, bool run = false)
        {
            switch (control.Context)
            {
                // Inspector.AttachmentSelection is for a selected attachment from mail item
                case AttachmentSelection attSelection:
                    if (!OutlookHelper.SendAttachmentsToDesktop(attSelection, run))
                        ShowNothingToCompare();
                    break;

                // Inspector.AttachmentSelection.Count == 0 AND Inspector.CurrentItem.Attachments.Count > 0 for currently opened mail item
                case Inspector insp:
                    // Selected attachments are used alone. Only with none selected does the code
                    // fall back to every attachment of the current mail.
                    if (insp.AttachmentSelection.Count >= 1)
                    {
                        if (!OutlookHelper.SendAttachmentsToDesktop(insp.AttachmentSelection, run))
                            ShowNothingToCompare();
                    }
                    else
                    {
                        if (insp.CurrentItem is MailItem mail && mail.Attachments.Count > 0)
                        {
                            if (!OutlookHelper.SendAttachmentsToDesktop(mail.Attachments, run))
                                ShowNothingToCompare();
                        }
                        else
                        {
                            // Reached for non-mail items as well as for mails without attachments.
                            MessageBox.Show("Selected element does not have any attachments", "Lornetec", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    break;

                // Explorer.AttachmentSelection is for a selected attachment from a mail item
                // Explorer.Selection.Item.Attachments is for selected in tree mail item attachments
                case Explorer exp:
                    if (exp.AttachmentSelection.Count >= 1)
                    {
                        if (!OutlookHelper.SendAttachmentsToDesktop(exp.AttachmentSelection, run))
                            ShowNothingToCompare();
                        // The break keeps the single-item selection path below from also running.
                        break;
                    }

                    Selection selection = exp.Selection;

                    if (selection.Count != 1)
                    {
                        // Zero items or several items are both rejected here.
                        MessageBox.Show("Please select either a single message with attachments", "Lornetec", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;
                    }

                    // try to read selected mail
                    dynamic selectedItem = selection[1];
                    OutlookItem item = new OutlookItem(selectedItem);

                    Attachments mailAttachments = item.Attachments;
                    // OutlookItem may return null attachments, so the null check comes before
                    // Count.
                    if (mailAttachments != null && mailAttachments.Count > 0)
                    {
                        if (!OutlookHelper.SendAttachmentsToDesktop(mailAttachments, run))
                            ShowNothingToCompare();
                    }
                    else
                    {
                        MessageBox.Show("Please select a message with attachments", "Lornetec", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    break;

                default:
                    DesktopCliHelperForAddIns.OpenEmptyWindow();
                    break;
            }
        }

        /// <summary>
        /// The text comes from the mail's inspector Word editor, which is cast to a Word document.
        /// A null mail, a non-Word editor, or a null selection or text all yield an empty string.
        /// </summary>
        private string GetSelectedTextFromMailItem(MailItem mailItem)
        {
            if (mailItem == null)
                return string.Empty;

            var doc = mailItem.GetInspector.WordEditor as Word.Document;

            if (doc == null)
                return string.Empty;

            // The selection is read through the document's Word Application, so it is Word's
            // current selection.
            return doc.Application.Selection?.Text ?? string.Empty;
        }
    }
    #endregion
}
