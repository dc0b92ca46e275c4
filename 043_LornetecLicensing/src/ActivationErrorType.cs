/*
 * Error kinds that ResolveType maps server error ids onto. Other also covers null and unknown ids.
 */
namespace Lornetec.Licensing
{
	public enum ActivationErrorType
	{
		CouldNotConnect,
		TooMany,
		NotFound,
		Other,
		Expired,
		ProductMismatch
	}
}
