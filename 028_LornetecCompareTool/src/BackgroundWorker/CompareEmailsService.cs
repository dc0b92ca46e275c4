/*
 * Converts two text files to PDF at the same time through the runners service, then sends both
 * PDFs to the runner as an email comparison and returns the path of the revision HTML it produces.
 * The same context id goes on both conversion requests and on the compare request. The markup
 * scheme comes from the default redline profile and is read after both conversions finish. A
 * separate static helper rewrites a revision HTML file: it adds underline to ins elements and
 * line-through to del elements, then writes the body's inner content to a temporary file.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Profiles;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.DesktopCommunicationUtils;


namespace Lornetec.CompareTool.BackgroundWorker
{
    public class CompareEmailsService : ICompareEmailsService
    {
        private readonly IRedlineProfilesService _redlineProfilesService;
        private readonly RunnersService _runnersService;

        public CompareEmailsService(RunnersService runnersService, IRedlineProfilesService redlineProfilesService)
        {
            _runnersService = runnersService;
            _redlineProfilesService = redlineProfilesService;
        }

        public async Task<FilePath> Handle(FilePath leftTxtFilePath, FilePath rightTxtFilePath)
        {
            var contextId = new ContextId(GuidExtensions.Identifier(6));
            // Task.WhenAll returns results in argument order, so index 0 is always the left
            // conversion and index 1 the right, whichever finishes first.
            var conversionResponses = await Task.WhenAll(
                _runnersService.RunAsync<ConversionResponse>(
                    new ConversionRequest(contextId)
                    {
                        OriginalFilePath = leftTxtFilePath,
                        TargetExtension = FileExtension.Pdf,
                    }),
                _runnersService.RunAsync<ConversionResponse>(
                    new ConversionRequest(contextId)
                    {
                        OriginalFilePath = rightTxtFilePath,
                        TargetExtension = FileExtension.Pdf,
                    })
            );

            var profileDefault = _redlineProfilesService.GetDefaultProfile();

            var compareRequest = new CompareEmailsRequest(contextId)
            {
                LeftPath = conversionResponses[0].OutputFilePath,
                RightPath = conversionResponses[1].OutputFilePath,
                RedlineSettings = profileDefault.RedlineMarkupScheme,
            };

            var compareResponse = await _runnersService.RunAsync<CompareEmailsResponse>(compareRequest);

            return compareResponse.RevisionHtmlFilePath;
        }

        /// <summary>
        /// Parses the file as XML, so input that is not well-formed XML throws here rather than
        /// being repaired.
        /// </summary>
        private static string PostProcessAsposeOutput(FilePath revisionHtmlFilePath)
        {
            XElement revisionXmlOfServerResponse = XElement.Parse(File.ReadAllText(revisionHtmlFilePath));

            foreach (var insElement in revisionXmlOfServerResponse.Descendants("ins"))
            {
                // Elements with no style attribute start from an empty string, so they still get
                // the added property.
                var currentStyle = insElement.Attribute("style")?.Value ?? "";
                var updatedStyle = AppendCssProperty(currentStyle, "text-decoration", "underline");
                insElement.SetAttributeValue("style", updatedStyle);
            }

            foreach (var delElement in revisionXmlOfServerResponse.Descendants("del"))
            {
                var currentStyle = delElement.Attribute("style")?.Value ?? "";
                var updatedStyle = AppendCssProperty(currentStyle, "text-decoration", "line-through");
                delElement.SetAttributeValue("style", updatedStyle);
            }

            // With no body element this is null and the next line throws.
            var bodyNode = revisionXmlOfServerResponse.Descendants("body").FirstOrDefault();

            // Concatenating the nodes serializes the body's children without the body tags
            // themselves.
            var inner = string.Concat(bodyNode.Nodes());
            return (string) TempFileFactory.FromContent("body.html", inner).FilePath;
        }

        /// <summary>
        /// The property check is a case-insensitive substring match, so any style already naming it
        /// is returned unchanged. Example: "color: red" with text-decoration/underline gives
        /// "color: red; text-decoration: underline !important;".
        /// </summary>
        private static string AppendCssProperty(string currentStyle, string property, string value)
        {
            if (currentStyle.IndexOf(property, System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return currentStyle;
            }

            // An empty or blank style gets no separator, so "" becomes "text-decoration:
            // line-through !important;".
            if (!string.IsNullOrWhiteSpace(currentStyle) && !currentStyle.TrimEnd().EndsWith(";"))
            {
                currentStyle += "; ";
            }

            return currentStyle + property + ": " + value + " !important;";
        }
    }
}
