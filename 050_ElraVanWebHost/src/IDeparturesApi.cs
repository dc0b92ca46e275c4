/*
 * A lifecycle pair: Mount takes the config and Unmount takes nothing, so config is supplied only
 * at mount time.
 */
namespace ElraVan.WebHost;

public interface IDeparturesApi
{
	void Mount(IDeparturesConfig config);

	void Unmount();
}
