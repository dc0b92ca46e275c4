using Lornetec.Bind.Engine.Views.Numbering;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Jobs;

/// <param name="Result">
/// The sidecar result summary, e.g. <see cref="GenerateResultDto.Success"/>,
/// <see cref="GenerateResultDto.ContentWarning"/>, etc..
/// </param>
/// <param name="OutputPath">
/// The output document path as per <see cref="GenerateResultDto.DocumentPath"/>.
/// </param>
/// <param name="AppliedSet">
/// The name of the filter set, i.e. <see cref="ApplyFilterSetJob.SetName"/>, that
/// resulted in this image being included in the output pdf (or empty if full-view).
/// </param>
internal sealed record GenerateOutcome(GenerateResultDto Result,
                                       string OutputPath,
                                       string AppliedSet,
                                       MeasuredFrontMatter FrontMatter);
