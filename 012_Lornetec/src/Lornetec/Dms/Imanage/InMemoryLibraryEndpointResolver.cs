/*
 * Keeps an in-memory, case-insensitive map from library ID to endpoint URL, with one lock guarding
 * both lookups and registrations.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Lornetec.Dms.Imanage;

/// <summary>
/// Thread-safe dictionary implementation of <see cref="IImanageLibraryEndpointResolver"/>.
/// </summary>
internal sealed class InMemoryLibraryEndpointResolver : IImanageLibraryEndpointResolver
{
    private readonly Dictionary<string, string> _map = new(StringComparer.OrdinalIgnoreCase);
    private readonly object _lock = new();

    public string? TryGetEndpointForLibrary(string libraryId)
    {
        lock (_lock)
        {
            return _map.TryGetValue(libraryId, out var ep) ? ep : null;
        }
    }

    public void RegisterLibraryForEndpoint(string libraryId, string endpointUrl)
    {
        lock (_lock)
        {
            // Registering a library again overwrites its earlier endpoint.
            _map[libraryId] = endpointUrl;
        }
    }
}
