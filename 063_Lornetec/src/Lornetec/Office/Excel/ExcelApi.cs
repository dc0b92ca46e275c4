
namespace Lornetec.Office.Excel
{
    public class ExcelApi : OfficeInteropApiBase
    {
        /// <summary>
        /// Declared but not referenced in this class.
        /// </summary>
        static readonly InteropOperationMode MAIN_OPERATION_MODE = InteropOperationMode.Sequential;

        internal override Lornetec.Docx.Common.IOfficeInteropConverter CreateOfficeInstance() => ExcelApplication.Create();
    }
}
