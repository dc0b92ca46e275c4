
namespace Lornetec.Office.Excel
{
    public class ExcelApi : OfficeInteropApiBase
    {
        /// <summary>
        /// The interop operation mode the constructor passes to the base class.
        /// </summary>
        static readonly InteropOperationMode MAIN_OPERATION_MODE = InteropOperationMode.Sequential;

        public ExcelApi() : base(MAIN_OPERATION_MODE) { }

        internal override Lornetec.Docx.Common.IOfficeInteropConverter CreateOfficeInstance() => ExcelApplication.Create();
    }
}
