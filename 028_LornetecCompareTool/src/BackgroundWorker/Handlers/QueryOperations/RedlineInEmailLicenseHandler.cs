using System.Text.Json;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.CompareTool.Services;
using log4net;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.QueryOperations
{
    /// <summary>
    /// Handler that returns the Redline in Email license information from the desktop background worker.
    /// </summary>
    public class RedlineInEmailLicenseHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RedlineInEmailLicenseHandler));
        private readonly RedlineInEmailLicenseRenewal _licenseRenewal;

        public RedlineInEmailLicenseHandler(RedlineInEmailLicenseRenewal licenseRenewal)
        {
            _licenseRenewal = licenseRenewal;
        }

        /// <summary>
        ///  Handle getting Redline in Email license information from the desktop background worker.
        /// </summary>
        public IpcMessageResponse Handle(GetRedlineInEmailLicenseQuery query)
        {
            try
            {
                var result = _licenseRenewal.Query();

                // The licence result is serialized with System.Text.Json default options, so
                // property names keep their C# casing.
                return new IpcMessageResponse.ContentResponse(JsonSerializer.Serialize(result));
            }
            catch (Exception ex)
            {
                Log.Error("Error in Redline in Email license query", ex);
                // Any exception from the query becomes a Failed response carrying its message, so
                // the caller never sees an unhandled error.
                return new IpcMessageResponse.Failed($"Redline in Email license query failed: {ex.Message}");
            }
        }
    }
}
