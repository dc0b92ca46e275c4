/*
 * Maps library ids to endpoint URLs through lookup and registration.
 */
namespace Lornetec.Dms.Imanage {
    public interface IImanageLibraryEndpointResolver {
        string TryGetEndpointForLibrary(string libraryId);
        void RegisterLibraryForEndpoint(string libraryId, string endpointUrl);
    }
}
