/*
 * Produces a departures table file in the requested output format from change list and clauses
 * JSON already on disk. The work runs under the request's culture. Both files are read,
 * deserialized and combined with the settings, display names, templates and export scope into a
 * DeparturesExporter. The exporter writes to a temp path. The response returns that path together
 * with most of the request's fields.
 */
using Lornetec.CompareRunner.Messages;
using Lornetec.Culture.il8n;
using Lornetec.Docx.ChangeList.DeparturesTable;
using Lornetec.Docx.ChangeList.DeparturesTable.Extraction;
using Lornetec.Docx.ChangeList.Json;
using Lornetec.Docx.ChangeList.Json.DTO;
using Lornetec.Docx.ChangeList.Models;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareRunner.PDFCompare {
    /// <summary>
    /// Handles the departures table generation for a given document pair
    /// </summary>
    public class RedlineDeparturesTableRequestHandler {
        static readonly ILog
            Log = LogManager.GetLogger(typeof(RedlineDeparturesTableRequestHandler));

        readonly ITempFileFactory _tempFileFactory;

        public RedlineDeparturesTableRequestHandler(
            ITempFileFactory tempFileFactory) {
            _tempFileFactory = tempFileFactory;
        }

        public RedlineDeparturesTableResponse Handle(
            RedlineDeparturesTableRequest req) {
            Log.Info("Generating departures table");

            // The temp file name is built from the fixed stem "departuresTable" and the request's
            // OutputFormat.
            var departuresTableFileName = new FileName("departuresTable", req.OutputFormat);
            var departuresTablePath = _tempFileFactory.FromFileName(departuresTableFileName).FilePath;

            // The culture scope stays open across reading, export and building the response, so
            // all of that work runs under req.Culture. It is disposed when the method returns.
            using (CultureManager.UseForCurrentRequest(req.Culture)) {

                // ChangeListPath and ClausesPath must both point at readable JSON files, since
                // each is read without a null check.
                var changeListData = File.ReadAllText(req.ChangeListPath).FromJson<ChangeListData>();

                var clausesData = File.ReadAllText(req.ClausesPath).FromJson<ClausesData>();

                // The right file's display name goes in twice: as a string for extraction and
                // unchanged for the exporter. The value built here is the exporter itself, despite
                // its variable name.
                var departuresExportParameters = new DeparturesExporter(new DeparturesExportParameters(
                    new DepartureExtractionParameters(
                        req.RedlineSettings,
                        changeListData,
                        clausesData,
                        req.RightFileDisplayName.ToString(),
                        req.ChangesReportPath!,
                        null,
                        req.FullClauseText),
                    req.LeftFileDisplayName,
                    req.RightFileDisplayName,
                    req.DeparturesTableTemplateDocx,
                    req.DeparturesTableTemplateHtml,
                    req.ExportScope));

                departuresExportParameters
                    .Export(departuresTablePath);

                // The response echoes the request's inputs next to the new path, so a caller can
                // see what the table was built from.
                return new RedlineDeparturesTableResponse(req) {
                    DeparturesTablePath = departuresTablePath,
                    OutputFormat = req.OutputFormat,
                    LeftFileDisplayName = req.LeftFileDisplayName,
                    RightFileDisplayName = req.RightFileDisplayName,
                    RedlineSettings = req.RedlineSettings,
                    ChangeListPath = req.ChangeListPath,
                    ClausesPath = req.ClausesPath,
                    DeparturesTableTemplateDocx = req.DeparturesTableTemplateDocx,
                    DeparturesTableTemplateHtml = req.DeparturesTableTemplateHtml,
                };
            }
        }
    }
}
