using System;
using System.IO;
using System.Text.RegularExpressions;
using iManage.IWInterfaces;
using iManage.iwObjects;
using iManage.Work.Tools;
using iManage.Work.Tools.Host;

namespace Lornetec.Dms.Imanage.Endpoints
{
    internal static class Extensions
    {
        public static WPicker2Base.JsonPostProfile WithLocalFileInfo(
            this WPicker2Base.JsonPostProfile profile,
            string path)
        {
            var fileInfo = new FileInfo(path);

            // The cast overflows for files of 2 GB or more.
            profile.DocProfile.Size = (int)fileInfo.Length;
            profile.DocProfile.Extension = fileInfo.Extension.TrimStart('.');
            profile.DocProfile.FileCreateDate = fileInfo.CreationTime;
            profile.DocProfile.FileEditDate = fileInfo.LastWriteTime;

            return profile;
        }

        /// <summary>
        /// Uses the numeric version when it is positive; otherwise takes trailing digits after the
        /// last dot of the document ID, e.g. "LIB!123.4" gives 4, and with no such digits gives 1.
        /// </summary>
        public static long GetVersionNo(IWDocumentProfile profile)
        {
            if (profile.DocumentVersionLong > 0)
            {
                return profile.DocumentVersionLong;
            }

            var matcher = new Regex(@"\.(\d+)$");
            var trimmedId = matcher.Match(profile.DocumentID);

            return trimmedId.Success ? long.Parse(trimmedId.Groups[1].Value) : 1;
        }

        public static (string, DateTime) GetDocumentInfo(IWDocumentProfile profile)
        {
            var id = profile.GetAttributeValueByID(WSProfileAttributeID.wSDocNum).ToString();
            var lastModified = (DateTime)profile.GetAttributeValueByID(WSProfileAttributeID.wSEditDate);

            // A null version attribute gives the bare number; otherwise the result is
            // "number.version", e.g. 123 and 2 give "123.2".
            return profile.GetAttributeValueByID(WSProfileAttributeID.wSDocVersion) is not { } version
                ? (id, lastModified)
                : ($"{id}.{version}", lastModified);
        }
    }
}
