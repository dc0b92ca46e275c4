/*
 * The V1 and V2 profile containers are each built with only their Version set and no profile list.
 * ToRedlineProfiles must return an empty collection for both rather than throwing.
 */
using Lornetec.CompareTool.Profiles.Serialization.V1;
using Lornetec.CompareTool.Profiles.Serialization.V2;
using Xunit;

namespace Lornetec.Desktop.Tests;

/// <summary>
/// Stored redline profile sets read back into profiles.
/// </summary>
public sealed class ProfilesContainerTests
{
    [Fact]
    public void A_stored_set_without_a_profile_list_reads_as_no_profiles()
    {
        Assert.Empty(new RedlineProfilesContainerV1 { Version = 1 }.ToRedlineProfiles(readOnly: false));
        Assert.Empty(new RedlineProfilesContainerV2 { Version = 2 }.ToRedlineProfiles(readOnly: false));
    }
}
