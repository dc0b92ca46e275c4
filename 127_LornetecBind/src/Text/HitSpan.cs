/*
 * Immutable value type marking a text span by its start and length.
 */
namespace Lornetec.Bind.Text;

public readonly record struct HitSpan(int Start, int Length);
