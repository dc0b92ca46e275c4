
using System;

namespace Lornetec.Metadata.WebHost
{
    /// <remarks>
    /// W69.4 — Backend → renderer state event for in-app download progress. Drives the Update settings tab's mid-download UI. Channel: "app:update-apply" (host → embedder broadcast).
    /// </remarks>
    public interface IUpdateApplyEvent
    {
        //	"status": "connecting" | "downloading" | "verifying" | "relaunching" | "error",
	string Status { get; set; }
	//	"progress": number,     // 0..1 — only meaningful when status === "downloading"
	double ? Progress { get; set; }
	//	"bytesTransferred": number,  // raw byte counter, optional enrichment
	double ? BytesTransferred { get; set; }
	//	"totalBytes": number,
	double ? TotalBytes { get; set; }
	//	"message": string,
	string ? Message { get; set; }
}
}
