// Stand-in for iManage.Work.Tools (iManage Work COM client, not served): only the members the parts
// call. The host session sends its REST calls over plain HTTP to the address it was made with; the
// pickers have no UI and always answer Cancel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Windows.Forms;
using iManage.IWInterfaces;
using iManage.Work.Tools.WPickerData;
using Newtonsoft.Json;

namespace iManage.Work.Tools.WPickerData
{
    public class WSaveTypeFilter
    {
        public WSaveTypeFilter() { }

        public WSaveTypeFilter(string type, uint index)
        {
            Type = type;
            Index = index;
        }

        public string Type { get; }
        public uint Index { get; }
    }

    public class WordSaveTypeFilters : List<WSaveTypeFilter> { }

    public class WAction
    {
        public WAction(string caption, uint id)
        {
            Caption = caption;
            Id = id;
        }

        public string Caption { get; }
        public uint Id { get; }
    }
}

namespace iManage.Work.Tools.Host
{
    public interface IWHostSession2 : IWHttpSession, IDisposable
    {
        bool Connected { get; }
        string UserEmail { get; }
        bool IsServerReachable { get; }
        string RestBaseUri { get; }
        bool Connect();
    }

    public static class WHostFactory
    {
        /// <summary>
        /// The client ID and cache ID are ignored here and no OAuth2 sign-in takes place; the
        /// session keeps only the server address.
        /// </summary>
        public static IWHostSession2 CreateOAuth2Session(string serverUrl, string clientId) => new WHostSession(serverUrl);

        public static IWHostSession2 CreateOAuth2CacheableSession(Guid cacheId, string serverUrl, string clientId) => new WHostSession(serverUrl);
    }

    /// <summary>Plain HTTP session against the given server address.</summary>
    internal sealed class WHostSession : IWHostSession2
    {
        public WHostSession(string url) => Url = url;

        public string Url { get; }
        public string RestBaseUri => Url.TrimEnd('/') + "/work/api/v1";
        public bool Connected { get; private set; }
        public string UserEmail => string.Empty;
        public bool IsServerReachable => Uri.TryCreate(Url, UriKind.Absolute, out _);
        /// <summary>
        /// Connecting here only checks that the address parses as an absolute URI; no network call
        /// is made, and UserEmail stays empty.
        /// </summary>
        public bool Connect() => Connected = IsServerReachable;
        public void Dispose() => Connected = false;
    }

    /// <summary>Sends REST calls relative to the session's REST base address; returns the HTTP status.</summary>
    public sealed class WRequester
    {
        private static readonly HttpClient Http = new();

        public WRequester(IWHostSession2 session) => Session = session;

        public IWHostSession2 Session { get; }

        private Uri Resolve(string uri) =>
            Uri.TryCreate(uri, UriKind.Absolute, out var absolute) ? absolute : new Uri(Session.RestBaseUri.TrimEnd('/') + "/" + uri);

        private static int Send(HttpRequestMessage request, ref string result)
        {
            using var response = Http.Send(request);
            result = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            return (int)response.StatusCode;
        }

        public int GetRequest(string uri, ref string result) => Send(new HttpRequestMessage(HttpMethod.Get, Resolve(uri)), ref result);

        public int PostRequest(string uri, string body, ref string result) =>
            Send(new HttpRequestMessage(HttpMethod.Post, Resolve(uri)) { Content = new StringContent(body, Encoding.UTF8, "application/json") }, ref result);

        public int GetStreamRequest(string uri, string fileName)
        {
            using var response = Http.Send(new HttpRequestMessage(HttpMethod.Get, Resolve(uri)));
            if (response.IsSuccessStatusCode)
            {
                using var file = File.Create(fileName);
                response.Content.ReadAsStream().CopyTo(file);
            }

            return (int)response.StatusCode;
        }

        public int PostStreamRequest(string uri, string filePath, string jsonProfile, ref string result)
        {
            using var content = new MultipartFormDataContent();
            content.Add(new StringContent(jsonProfile, Encoding.UTF8, "application/json"), "profile");
            content.Add(new StreamContent(File.OpenRead(filePath)), "file", Path.GetFileName(filePath));
            return Send(new HttpRequestMessage(HttpMethod.Post, Resolve(uri)) { Content = content }, ref result);
        }
    }

    public abstract class WRequesterBase2
    {
        protected WRequesterBase2(IWHostSession2 session) => Requester = new WRequester(session);

        public WRequester Requester { get; }
    }

    public class WPicker2Base : IDisposable
    {
        public class JsonDocProfile
        {
            [JsonProperty("size")] public int Size { get; set; }
            [JsonProperty("extension")] public string Extension { get; set; }
            [JsonProperty("file_create_date")] public DateTime FileCreateDate { get; set; }
            [JsonProperty("file_edit_date")] public DateTime FileEditDate { get; set; }
        }

        public class JsonPostProfile
        {
            [JsonProperty("doc_profile")] public JsonDocProfile DocProfile { get; set; } = new();

            public string ToJson() => JsonConvert.SerializeObject(this);
        }

        public class WPickerObject
        {
            public bool MultipleSelection { get; set; }
            public bool MultipleVersionSelection { get; set; }
            public string FileNameWithoutExtension { get; set; }
            public WordSaveTypeFilters TypeFilters { get; set; }
            public string Caption { get; set; }
            public string StartingLocation { get; set; }
            public WAction Action { get; private set; }
            public void SetAction(WAction action) => Action = action;
        }

        public class WFolder
        {
            public string ID { get; set; }
        }

        protected WPicker2Base(IWHostSession2 session) => SelectedSession = session;

        public WPickerObject PickerObject { get; } = new();

        public IWHostSession2 SelectedSession { get; protected set; }

        /// <summary>The stand-in has no dialog: it always answers Cancel.</summary>
        public DialogResult ShowModal() => DialogResult.Cancel;

        /// <summary>
        /// The profile argument is ignored: an empty profile with zero size and default dates comes
        /// back.
        /// </summary>
        public JsonPostProfile DocumentProfileToJson(IWDocumentProfile profile) => new();

        public void Dispose() { }
    }

    public class WFilePicker2 : WPicker2Base
    {
        public WFilePicker2(IWHostSession2 session) : base(session) { }

        public IWDocumentProfile SelectedDocument { get; set; }
        public IWDocumentProfile[] SelectedDocuments { get; set; }
    }

    public class WNewProfilePicker2 : WPicker2Base
    {
        public WNewProfilePicker2(IWHostSession2 session) : base(session) { }

        public IWDocumentProfile NewDocument { get; set; } = new WDocumentProfile();
        public WFolder SaveLocation { get; set; } = new();
    }

    public class WNewVersionPicker2 : WPicker2Base
    {
        public WNewVersionPicker2(IWHostSession2 session, IWDocumentProfile original) : base(session) => OriginalDocument = original;

        public IWDocumentProfile OriginalDocument { get; }
        public IWDocumentProfile NewVersionDocument { get; set; } = new WDocumentProfile();
    }
}
