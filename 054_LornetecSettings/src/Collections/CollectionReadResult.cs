namespace Lornetec.Settings.Collections
{

	/// <summary>
	/// The outcome of reading a collection: its state, the data itself, and details of
	/// any problem found.
	/// </summary>
	public sealed record CollectionReadResult (CollectionState State, CollectionContent Collection,
		string Problem);

}
