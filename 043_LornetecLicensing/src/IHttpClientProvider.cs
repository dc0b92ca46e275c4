using System.Net.Http;

namespace Lornetec.Licensing;

/// <summary>
/// Provides <see cref="HttpClient"/> instances with the same proxy as Lornetec.Licensing libraries.
/// <para>
/// New code should prefer dependency injection so this service is connected directly in constructor(s), except when
/// this would subvert the rest of the inbuild library design.
/// </para>
/// </summary>
public interface IHttpClientProvider
{
	/// <summary>
	/// Each call returns a new client with its own proxy handler; callers own and dispose it.
	/// </summary>
	HttpClient GetHttpClient();
}
