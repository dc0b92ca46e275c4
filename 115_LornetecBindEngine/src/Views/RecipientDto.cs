/*
 * Describes one recipient of a packaged email draft by its id, name, role and audience, with a
 * flag for external recipients.
 */
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

/// <summary>A recipient of a packaged email draft.</summary>
public sealed record RecipientDto
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required RecipientRole Role { get; init; }
    public required string AudienceId { get; init; }
    public required bool External { get; init; }
}
