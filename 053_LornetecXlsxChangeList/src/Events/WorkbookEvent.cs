using System.Linq;

namespace Lornetec.Xlsx.ChangeList.Events
{
    /// <summary>
    /// An event that occurs at the workbook level
    /// </summary>
    public abstract record WorkbookEvent
    {
        /// <summary>
        /// Because this constructor is private, only the records nested here can call it, so new
        /// kinds of workbook change belong beside InsertSheet, DeleteSheet and RenameSheet, and
        /// code matching on these three sees every kind defined here.
        /// </summary>
        private WorkbookEvent()
        {
        }

        /// <summary>
        /// Inserts a new sheet into the workbook
        /// </summary>
        /// <param name="Id">
        /// The ID of the worksheet
        /// </param>
        public sealed record InsertSheet(WorksheetId Id) : WorkbookEvent;

        /// <summary>
        /// Deletes a sheet from the workbook
        /// </summary>
        /// <param name="Id">
        /// The ID of the worksheet
        /// </param>
        public sealed record DeleteSheet(WorksheetId Id) : WorkbookEvent;

        /// <summary>
        /// Changes the name of a sheet in the workbook
        /// </summary>
        /// <param name="Id">
        /// The ID of the worksheet
        /// </param>
        /// <param name="Original">
        /// The original sheet name
        /// </param>
        /// <param name="Modified">
        /// The modified sheet name
        /// </param>
        public sealed record RenameSheet(WorksheetId Id, string Original, string Modified) : WorkbookEvent;
    }
}
