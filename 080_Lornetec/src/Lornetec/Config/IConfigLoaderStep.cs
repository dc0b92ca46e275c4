using Newtonsoft.Json.Linq;

namespace Lornetec.Config
{
    /// <summary>
    /// Steps are chained: each one's returned JObject is passed as input to the next step.
    /// </summary>
    public interface IConfigLoaderStep
    {
        // Given a JObject representing the contents of a .json file, apply some
        // operation - generally, `Merge` its result with the provided JObject
        // (which could come from a previous call to Setup) and return it.
        JObject Setup(JObject jo);
    }
}
