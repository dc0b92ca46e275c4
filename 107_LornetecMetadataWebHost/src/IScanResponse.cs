/*
 * Wraps one IScanReportDto under the report key, which is omitted when null.
 */
using Newtonsoft.Json;


namespace Lornetec.Metadata.WebHost
{
    public interface IScanResponse
    {
        //	"report": IScanReportDto
	[JsonProperty("report", NullValueHandling = NullValueHandling.Ignore)]
	IScanReportDto Report { get; set; }
}
}
