namespace Lornetec.HttpListener.CompareTool.Services.V2
{
    /// <summary>
    /// All members start null; only the ones relevant to the document type are expected to be set,
    /// slides for PowerPoint and sheet and range for Excel.
    /// </summary>
    public class SelectionMetadataDto
    {
        /// <summary>
        /// The base of these indices, zero or one, is not fixed here and must match the consumer.
        /// </summary>
        private int[] slideIndices;

        private string worksheetName;

        private string cellRange;

        /// <summary>
        /// PowerPoint: Array of slide indices
        /// </summary>
        public int[] SlideIndices {
            get {
                return slideIndices;
            }
            set {
                slideIndices = value;
            }
        }

        /// <summary>
        /// Excel: Worksheet name
        /// </summary>
        public string WorksheetName {
            get {
                return worksheetName;
            }
            set {
                worksheetName = value;
            }
        }

        /// <summary>
        /// Excel: Cell range in A1 notation (e.g., "A1:D10")
        /// </summary>
        public string CellRange {
            get {
                return cellRange;
            }
            set {
                cellRange = value;
            }
        }

        public SelectionMetadataDto() {
        }
    }
}
