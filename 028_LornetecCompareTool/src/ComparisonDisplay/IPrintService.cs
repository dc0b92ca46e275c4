namespace Lornetec.CompareTool.ComparisonDisplay
{
    /// <summary>
    /// Prints a PDF file through the system print dialog.
    /// </summary>
    public interface IPrintService
    {
        void Print(string filePath);

        void PrintAsync(string filePath);
    }
}
