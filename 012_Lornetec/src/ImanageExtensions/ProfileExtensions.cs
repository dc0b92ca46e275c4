/*
 * Reads local file details and document profile attributes for upload code. ApplyFileInfo copies a
 * file's size, extension without its leading dot and timestamps onto a post profile, and returns
 * that same profile so calls can be chained. The other two helpers work out a version number and a
 * display name from an existing profile.
 */
namespace ImanageExtensions;

using System;
using System.IO;
using System.Text.RegularExpressions;

using iManage.IWInterfaces;
using iManage.Work.Tools;
using iManage.Work.Tools.Host;

using static iManage.Work.Tools.Host.WPicker2Base;

internal static class ProfileExtensions
{
    public static JsonPostProfile ApplyFileInfo(this JsonPostProfile source, string path)
    {
        var localFile = new FileInfo(path);

        source.DocProfile.Size = (int)localFile.Length;
        source.DocProfile.Extension = localFile.Extension.TrimStart('.');
        source.DocProfile.FileCreateDate = localFile.CreationTime;
        source.DocProfile.FileEditDate = localFile.LastWriteTime;
        return source;
    }

    public static long GetDocumentVersion(IWDocumentProfile profile)
    {
        // A positive stored version wins; otherwise the trailing ".digits" of the ID is used, so
        // "123.4" gives 4, and an ID with no such suffix gives 1.
        if (profile.DocumentVersionLong > 0)
        {
            return profile.DocumentVersionLong;
        }

        var match = Regex.Match(profile.DocumentID, @"\.(\d+)$");
        if (!match.Success)
        {
            return 1;
        }

        return long.Parse(match.Groups[1].Value);
    }

    public static (string DocumentName, DateTime DocumentDate) GetDocumentNameAndDate(
        IWDocumentProfile documentProfile)
    {
        var documentNumber = ((object)documentProfile.GetAttributeValueByID(
            WSProfileAttributeID.WSPAttribID_DocNumber)).ToString();
        var documentDate =
            (DateTime)documentProfile.GetAttributeValueByID(WSProfileAttributeID.WSPAttribID_DocDate);
        var documentName = documentProfile.GetAttributeValueByID(WSProfileAttributeID.WSPAttribID_DocVersion);

        // With no version attribute the name is the bare number; with one it is
        // number-dot-version, so 123 and 2 give "123.2".
        return documentName == null
            ? (documentNumber, documentDate)
            : ($"{documentNumber}.{documentName}", documentDate);
    }
}
