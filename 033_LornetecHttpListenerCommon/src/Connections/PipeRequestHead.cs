/*
 * Carries a request's method, path, query string and header name/value pairs.
 */
using System.Collections.Generic;

namespace Connections;

internal sealed record PipeRequestHead(
	string Method,
	string Path,
	string QueryString,
	List<string[]> Headers
);
