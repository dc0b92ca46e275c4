/*
 * Immutable snapshot of one workbook's state: all seven fields are readonly and set only by the
 * constructor, which stores each argument unchanged, so an instance's values cannot change after
 * creation.
 */
namespace Lornetec.Office.Excel
{
    public class ExcelWorkbook
    {
        public readonly string FullName;
        public readonly string Name;
        public readonly bool ProtectedView;
        public readonly bool ReadOnly;
        public readonly bool Active;
        public readonly bool Saved;
        public readonly string ExcelVersion;

        public ExcelWorkbook(string fullName, string name, bool protectedView, bool readOnly, bool active, bool saved, string excelVersion)
        {
            FullName = fullName;
            Name = name;
            ProtectedView = protectedView;
            ReadOnly = readOnly;
            Active = active;
            Saved = saved;
            ExcelVersion = excelVersion;
        }
    }
}
