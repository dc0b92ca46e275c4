/*
 * Supplies the fixed base URL that every log upload request path is appended to.
 */
namespace Lornetec.ExceptionHandling
{
    public class LogConfig
    {
        public string ActivationEndpoint { get; }

        public LogConfig()
        {
            ActivationEndpoint = "https://vendor.example/licensing/";
        }
    }
}
