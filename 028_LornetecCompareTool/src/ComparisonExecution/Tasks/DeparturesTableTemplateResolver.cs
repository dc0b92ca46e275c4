/*
 * Builds file paths for the departures-table templates: the docx and html versions are looked up
 * in the Microsoft\Templates folder under the user's application data folder, and the default docx
 * templates come from DeparturesExporter. The local lookups check that the file exists, and the
 * request goes without a custom template when it does not.
 */
using System;
using Lornetec.Docx.ChangeList.DeparturesTable;
using Lornetec.Utilities.NetStandard.Files;


namespace Lornetec.CompareTool.ComparisonExecution.Tasks
{
    public class DeparturesTableTemplateResolver
    {
        public static FilePath ResolveDocxTemplate()
        {
            // Returns null rather than a path when the file is absent. This lets the request field
            // be left empty, and callers must allow for that.
            var localResource = DepartureTemplatesFolder / "DeparturesTableTemplate.docx";
            return System.IO.File.Exists((string)localResource) ? localResource : null;
        }

        public static FilePath ResolveHtmlTemplate()
        {
            var localResource = DepartureTemplatesFolder / "DeparturesTableTemplate.html";
            return System.IO.File.Exists((string)localResource) ? localResource : null;
        }

        public static FilePath ResolveDefaultDocxTemplate()
        {
            return DeparturesExporter.ResolveDefaultDocxTemplate();
        }

        public static FilePath ResolveDefaultCombinedDocxTemplate()
        {
            return DeparturesExporter.ResolveDefaultCombinedDocxTemplate();
        }

        /// <summary>
        /// This is a static readonly field, so it is set once by the type initializer before any of
        /// these static methods reads it.
        /// </summary>
        static readonly Directory DepartureTemplatesFolder = (Directory)Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) /
            "Microsoft".Dir() / "Templates".Dir();
    }
}
