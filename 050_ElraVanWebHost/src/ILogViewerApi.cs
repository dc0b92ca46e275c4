/*
 * Mount and Unmount take no arguments, so no configuration passes through this interface.
 */
namespace ElraVan.WebHost;

public interface ILogViewerApi
{
	void Mount();

	void Unmount();
}
