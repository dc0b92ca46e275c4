/*
 * Immutable record pairing a reason text with a Quad area; ContentFree defaults to false.
 */
using Lornetec.Bind.Text;

namespace Lornetec.Bind.Pdf;

internal sealed record Hazard(string Reason, Quad Area, bool ContentFree = false);
