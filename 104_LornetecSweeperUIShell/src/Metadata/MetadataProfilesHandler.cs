/*
 * Serves the "profiles.load" query by loading the profile store and returning it as a transport
 * DTO, computed synchronously and wrapped in a completed task.
 */
using System.Threading.Tasks;
using Lornetec.Sweeper.Types.Extensions;
using Lornetec.Sweeper.Types.Storage;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.WebFrame.Abstractions.Queries;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

internal sealed class MetadataProfilesHandler(IProfileStore profileStore)
    : QueryHandler<ProfileLoadResultDto>("profiles.load")
{
    public override Task<ProfileLoadResultDto> HandleAsync() => Task.FromResult(profileStore.Load().ToDto());
}
