/*
 * Sets a cleaning action for one metadata kind across a document family.
 */
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Policies;

public record PolicyRule(DocumentFamily Family, MetadataKind Kind, CleaningAction Action);
