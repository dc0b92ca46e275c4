/*
 * Outcome of a license check: Current, Stale or Unreachable.
 */
namespace Lornetec.Licensing
{
	public enum ValidateLicenseResult
	{
		Current,
		Stale,
		Unreachable
	}
}
