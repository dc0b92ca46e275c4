/*
 * A mount/unmount pair whose config is an untyped object, unlike the typed config that
 * IDeparturesApi takes.
 */
namespace ElraVan.WebHost;

public interface IFileManagerApi
{
	void Mount(object config);

	void Unmount();
}
