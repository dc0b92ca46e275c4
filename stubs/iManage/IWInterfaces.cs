// Stand-in for iManage.IWInterfaces (iManage Work COM client, not served): only the members the parts call.
using System;
using System.Collections.Generic;

namespace iManage.IWInterfaces
{
    public enum IWEnumLoginStatusCode
    {
        Success = 0,
        Failed = 1,
        Cancelled = 2,
        ServerUnreachable = 3,
    }

    public enum WSProfileAttributeID
    {
        WSPAttribID_DocNumber,
        WSPAttribID_DocVersion,
        WSPAttribID_DocDate,
        WSPAttribID_EditDate,
        wSDocNum = WSPAttribID_DocNumber,
        wSDocVersion = WSPAttribID_DocVersion,
        wSEditDate = WSPAttribID_EditDate,
    }

    public interface IWDocumentProfile
    {
        string DocumentID { get; }
        long DocumentVersionLong { get; }
        string DocumentLibrary { get; }
        object GetAttributeValueByID(WSProfileAttributeID id);
    }

    /// <summary>A session reached over HTTP; Url is the server's address.</summary>
    public interface IWHttpSession
    {
        string Url { get; }
    }

    /// <summary>Stand-in document profile: a plain attribute bag.</summary>
    public class WDocumentProfile : IWDocumentProfile
    {
        public Dictionary<WSProfileAttributeID, object> Attributes { get; } = new();
        public string DocumentID { get; set; }
        public long DocumentVersionLong { get; set; }
        public string DocumentLibrary { get; set; }
        public object GetAttributeValueByID(WSProfileAttributeID id) => Attributes.TryGetValue(id, out var v) ? v : null;
    }
}
