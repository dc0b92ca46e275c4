using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Local
{
    /// <summary>
    /// A contract for a exporting file(s) from a comparison.
    /// </summary>
    public interface ISaveOutputExporter
    {
        /// <summary>
        /// Saves file(s) from a set of export targets from a comparison.
        /// </summary>
        /// <param name="files">The <see cref="ExportTarget"/> of file(s) to be exported from the comparison.</param>
        /// <param name="options">
        /// Extra saving options.
        /// </param>
        /// <returns>
        /// Export results.
        /// </returns>
        public ExporterResult Export(ExportTarget[] files, ExporterOptions? options = null);
    }
}
