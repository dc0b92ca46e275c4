/*
 * Builds an Outlook email from the exported files, attaching non-HTML files and inlining HTML
 * exports as the body. Export reads the custom subject and body from desktop settings. It fills
 * the body from custom text, optional DMS links to the compared input files, inlined HTML, or a
 * generated attachment sentence, then asks Outlook to create the message. COM failures become
 * failed results. BuildAttachments drops HTML targets, resolves duplicate names and pairs each
 * path with a name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using Lornetec.CompareTool.Configuration;
using Lornetec.Culture;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.ExceptionHandling;
using Lornetec.Office.Outlook;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using ExportResources = Lornetec.Culture.Export;

namespace Lornetec.CompareTool.Exporters
{
    public class OutlookOutputExporter : IOutputExporter
    {
        /// <summary>
        /// Source of the custom subject and body; it is read on every Export, so changed settings
        /// apply to the next email.
        /// </summary>
        private readonly IDesktopSettingsProvider _IDesktopSettingsProvider;

        public OutlookOutputExporter(IDesktopSettingsProvider desktopSettingsProvider)
        {
            _IDesktopSettingsProvider = desktopSettingsProvider;
        }

        public ExporterId Id => ExporterId.Email;

        public string Label => ExportResources.Exporter_Email_Label;

        public string RibbonLabel => Shared.Email;

        public IList<string> SupportedExtensions => new List<string>
        {
            "pdf",
            "docx",
            "html",
            "xlsx",
            "pptx",
            "csv"
        };

        public bool SupportsMultiple => true;

        public bool IsIntegrationExporter => false;

        public string ActionLabel => ExportResources.Exporter_Email_Label;

        public ExporterResult Export(ExportTarget[] files, ExporterOptions options = null)
        {
            // Outlook is obtained first, even when the export later fails for lack of attachments.
            var outlookApp = OutlookApplication.GetOrCreate();

            var customSubject = _IDesktopSettingsProvider.CustomEmailSubject;
            var customBody = _IDesktopSettingsProvider.CustomEmailBody;
            // A blank or whitespace-only custom subject falls back to the default resource
            // subject.
            var subject = string.IsNullOrWhiteSpace(customSubject) ? ExportResources.Email_DefaultSubject : customSubject;

            var body = new StringBuilder();
            // HTML exports are never attached; their text becomes the body instead, and
            // BuildAttachments filters them out.
            var htmlFiles = files.Where(f => f.Source.Extension == FileExtension.Html).ToArray();
            var attachmentTuples = BuildAttachments(files);

            if (!customBody.IsNullOrEmpty())
            {
                body.Append(customBody);
            }

            // A link is used only when its option flag is set and the input file is a DMS file;
            // otherwise the link stays null and that side is skipped.
            var leftDmsInputFile = options?.IncludeLeftDmsLink == true
                ? options.InputFiles?.OriginalInputFile as IDmsInputFile
                : null;
            string leftDmsInputFileLink = leftDmsInputFile?.DmsLink;

            var rightDmsInputFile = options?.IncludeRightDmsLink == true
                ? options.InputFiles?.ModifiedInputFile as IDmsInputFile
                : null;
            string rightDmsInputFileLink = rightDmsInputFile?.DmsLink;

            // Any link makes the body HTML, because the links are written as markup.
            var includesDmsLinks = leftDmsInputFileLink != null || rightDmsInputFileLink != null;

            if (includesDmsLinks)
            {
                body.AppendLine("<p>");
                if (leftDmsInputFileLink != null)
                {
                    AppendDmsLink(body, ExportResources.OutputLabel_OriginalFile, leftDmsInputFileLink,
                        options?.InputFiles?.OriginalInputFile);
                }

                if (rightDmsInputFileLink != null)
                {
                    AppendDmsLink(body, ExportResources.OutputLabel_ModifiedFile, rightDmsInputFileLink,
                        options?.InputFiles?.ModifiedInputFile);
                }
                body.AppendLine("</p>");
            }

            // The attachment sentence is written only when nothing else fills the body; for
            // example, a.pdf and b.docx give the multiple format with "a.pdf, b.docx".
            if (htmlFiles.Length == 0 && customBody.IsNullOrEmpty() && !includesDmsLinks)
            {
                var fileNames = string.Join(", ", attachmentTuples.Select(t => t.FileName));
                if (attachmentTuples.Count == 1)
                {
                    body.AppendFormat(CultureInfo.CurrentCulture, ExportResources.Email_Attachments_Single_Format, fileNames);
                }
                else if (attachmentTuples.Count > 1)
                {
                    body.AppendFormat(
                        CultureInfo.CurrentCulture,
                        ExportResources.Email_Attachments_Multiple_Format,
                        fileNames
                    );
                }
                else
                {
                    // With no custom body, links, HTML or attachments there is nothing to send, so
                    // failure is returned before any email is created.
                    return new ExporterResult(false, string.Format(
                        CultureInfo.CurrentCulture,
                        Messages.Export_Email_CreateFailed,
                        Label
                    ));
                }
            }

            else if (htmlFiles.Length > 0)
            {
                foreach (var htmlFile in htmlFiles)
                {
                    // Each HTML file is read whole and appended in array order, after any custom
                    // body and links.
                    var content = System.IO.File.ReadAllText((string)htmlFile.Source);
                    body.Append(content);
                }
            }

            try
            {
                // The last argument marks the body as HTML whenever it holds inlined HTML or link
                // markup.
                outlookApp.CreateEmailWithAttachments(
                    attachmentTuples,
                    subject,
                    body.ToString(),
                    htmlFiles.Length > 0 || includesDmsLinks);
                return new ExporterResult(true, Messages.Exporter_Email_Success);

            }
            catch (COMException ex)
            {
                // The exception goes to the shared handler first, and is then turned into a result
                // so the caller still gets a message.
                ExceptionsPubSub.Instance.RequestHandling(ex);

                // For this error code, a message containing both "dialog" and "open" maps to a
                // dialog-open message; other messages get a generic failure.
                if (ex.ErrorCode == unchecked((int)0x80004005))
                {
                    var message = ex.Message ?? string.Empty;
                    if (message.Contains("dialog", StringComparison.OrdinalIgnoreCase) &&
                        message.Contains("open", StringComparison.OrdinalIgnoreCase))
                    {
                        return new ExporterResult(false, Messages.Outlook_DialogOpen);
                    }

                    return new ExporterResult(false, Messages.Outlook_ExportFailed_Generic);
                }

                // Any other COM error code passes Outlook's own message text through.
                return new ExporterResult(false, ex.Message);
            }

            void AppendDmsLink(StringBuilder body, string label, string link, Lornetec.Dms.InputFile.IInputFile inputFile)
            {
                // The link text is the input file's display name, or the label when there is no
                // input file; the label, link and name are all HTML-encoded.
                var displayName = inputFile?.DisplayFileName.ToString() ?? label;
                var encodedDisplayName = WebUtility.HtmlEncode(displayName);
                body.AppendLine(
                    CultureInfo.InvariantCulture,
                    $"<strong>{WebUtility.HtmlEncode(label)}:</strong> <a href=\"{WebUtility.HtmlEncode(link)}\">{encodedDisplayName}</a><br>");
            }
        }

        /// <summary>
        /// Resolves duplicate file names among the non-HTML exports before building the
        /// attachment pathname tuple list.
        /// </summary>
        internal static IReadOnlyList<(FilePath FilePath, FileName FileName)> BuildAttachments(
            IReadOnlyList<ExportTarget> files)
        {
            // The resolver sees only non-HTML targets, so HTML names never count as duplicates.
            var resolved = UniqueFileNameResolver.ResolveExportTargets(
                files.Where(f => f.Source.Extension != FileExtension.Html));
            // The limit passed is 255, the same as FilePathMaxCharacterLimit.
            return ExporterUtils
                .CreateFilePathTuples(resolved.ToArray(), 255)
                .ToList();
        }

        public int FilePathMaxCharacterLimit => 255;
    }
}
