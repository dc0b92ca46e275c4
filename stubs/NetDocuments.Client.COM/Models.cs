// Stand-in for the NetDocuments.Client.COM.Models the NetDocuments integration builds or reads (the
// NetDocuments client's COM library is not served).
using System;
using System.Collections.Generic;
using NetDocuments.Client.COM.Interfaces;

namespace NetDocuments.Client.COM.Models
{
    /// <summary>What the echoing service knows about a document echoed to a local path.</summary>
    public class NdDocumentInfo
    {
        public string Cabinet { get; set; }
        public string CreatedBy { get; set; }
        public string FileName { get; set; }
        public string Identifier { get; set; }
        public DateTime LastModified { get; set; }
        public int Version { get; set; }
    }

    public class ImportDocumentRequest
    {
        public string LocalDocumentPath { get; set; }
        public string DocumentName { get; set; }
        public string CabinetId { get; set; }
        public string ContainerId { get; set; }
        public bool MakeOfficial { get; set; }
        public bool CreateNewVersion { get; set; }
        public IProfileAttributesCollection ProfileAttributes { get; set; }

        public override string ToString() => $"{LocalDocumentPath} -> {CabinetId}/{ContainerId} ({DocumentName})";
    }

    public class ImportDocumentsRequestCollection
    {
        private readonly List<ImportDocumentRequest> requests = new List<ImportDocumentRequest>();

        public int Count => requests.Count;

        public void Add(ImportDocumentRequest request) => requests.Add(request);
    }

    public class SaveAttachmentInfo : ISaveAttachmentInfo
    {
        public string AttachmentType { get; set; }
        public string Description { get; set; }
        public string DocumentId { get; set; }
        public string Extension { get; set; }
        public string Name { get; set; }
    }
}
