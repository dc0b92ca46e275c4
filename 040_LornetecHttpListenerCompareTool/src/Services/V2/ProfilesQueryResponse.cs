/*
 * List of profile names with the one currently selected.
 */
namespace Lornetec.HttpListener.CompareTool.Services.V2;

public class ProfilesQueryResponse
{
    public string[] Profiles { get; set; } = System.Array.Empty<string>();
    public string CurrentProfile { get; set; } = "";
}
