/*
 * Holds a response status code and a list of headers, each header a string array.
 */
using System.Collections.Generic;

namespace PipeResponses;

internal sealed record PipeResponseHead(int Status, List<string[]> Headers);
