/*
 * Answers a profiles query with JSON that holds the names of all redline profiles from the
 * profiles service and the service's default profile name as the current one. Any exception is
 * logged and returned as a Failed response that carries its message.
 */
using System.Text.Json;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.CompareTool.Profiles;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.QueryOperations;

public class ProfilesHandler
{
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ProfilesHandler));

    private readonly IRedlineProfilesService _redlineProfilesService;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ConvertToPrimaryConstructor")]
    public ProfilesHandler(IRedlineProfilesService redlineProfilesService)
    {
        _redlineProfilesService = redlineProfilesService;
    }

    public IpcMessageResponse Handle(GetProfilesQuery query)
    {
        try
        {
            Log.Debug("Profiles query");
            
            // Only the profile names are sent, in the order the service returns them.
            var profiles = _redlineProfilesService.GetProfiles().Select(p => p.Name).ToArray();
            // This may be null, which serializes as a JSON null CurrentProfile.
            string? currentProfile = _redlineProfilesService.DefaultProfileName;
            
            Log.Debug($"Found {profiles.Length} profiles, current: {currentProfile}");
            
            return new IpcMessageResponse.ContentResponse(JsonSerializer.Serialize(new
            {
                Profiles = profiles,
                CurrentProfile = currentProfile
            }));
        }
        catch (Exception ex)
        {
            Log.Error($"Error in profiles query: {ex.Message}", ex);
            return new IpcMessageResponse.Failed($"Profiles query failed: {ex.Message}");
        }
    }
}
