namespace Lornetec.Dms.SharePoint.Discovery;

/// <summary>
/// Thrown by <see cref="CommunicationSitesDiscoverer" /> when every discovery source
/// failed. The caller (<c>DocumentPickerUi</c>) catches this specific type and routes
/// the user to the per-site picker instead of pretending the discovery worked.
/// </summary>
public sealed class DiscoveryAllSourcesFailedException :
	Exception
{
	/// <summary>
	/// Creates the exception with the given message.
	/// </summary>
	public DiscoveryAllSourcesFailedException( string message ) :
		base( message )
	{
		// No extra state; the message is self-describing.
	}
}
