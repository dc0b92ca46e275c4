using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Utilities.NetStandard.Mail
{
    /// <summary>Decides which mail attachments can be sent to a comparison.</summary>
    public static class ComparableAttachment
    {
        /// <summary>Documents Word can open or import, workbooks, presentations and PDFs.</summary>
        public static bool IsComparable(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            var extension = FileName.Parse(fileName).Extension;
            return extension.IsConvertableToWord()
                   || extension.IsExcelWorkbook()
                   || extension.IsPowerPointPresentation()
                   || extension.IsPdf();
        }
    }
}
