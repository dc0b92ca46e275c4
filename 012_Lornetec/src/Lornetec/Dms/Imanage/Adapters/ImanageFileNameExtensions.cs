using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Imanage.Adapters;

public static class ImanageFileNameExtensions
{
    /// <summary>
    /// A file name for a document name iManage returned, with characters Windows does not allow in
    /// file names dealt with as <see cref="FileName.ParseWindowsFriendly"/> does.
    /// </summary>
    public static FileName ToWindowsFriendlyFileName(this string fileName) => FileName.ParseWindowsFriendly(fileName);
}
