/*
 * Pins a cleaning action to one exact resource path and metadata kind.
 */
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Policies;

public record PolicyOverride(ResourcePath Resource, MetadataKind Kind, CleaningAction Action);
