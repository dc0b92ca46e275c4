namespace Lornetec.Licensing
{
	/// <summary>
	/// Determines enforcement level for product keys. Used in regulator keys.
	/// </summary>
	public enum PolicyType
	{
		/// <summary>
		/// No limit on products - no limit on product keys in an XML feed.
		/// </summary>
		None,
		/// <summary>
		/// Single product use for the process - limit of one product keys in an XML feed. SDK should have deactivated
		/// any persisted activations before trying to activate the supplied key.
		/// </summary>
		Manual,
		/// <summary>
		/// Single product use for the process - limit of one product keys in an XML feed. SDK will check the current
		/// user directory for a persisted activation and require it to be same as the producted in the XML feed.
		/// Otherwise, or if one does not exist, activation will succeed and an activation will be persisted.
		/// </summary>
		CurrentUser, 
		/// <summary>
		/// Multi product use for the process - limit of one product keys in an XML feed. SDK will check for a persisted
		/// activation and require it to be same as the producted in the XML feed. Otherwise, or if one does not exist,
		/// activation will succeed and an activation will be persisted
		/// </summary>
		LocalMachine
	}
}
