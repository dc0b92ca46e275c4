using Lornetec.Bind.Types;
using System.Collections.Generic;

namespace Lornetec.Bind.Engine.Redaction
{
    /// <summary>
    /// PURE refusal classification for finalise (unit-testable). A bundle may be
    /// finalised ONLY from Drafted or Reverted, with zero pending, a verification
    /// that has not failed, zero validation errors and no unacknowledged warnings.
    /// </summary>
    internal static class FinaliseVerdict
    {
        public static IReadOnlyList<RefusalDto> Refusals(
            BundleState state,
            int pendingLeft,
            int validationErrors,
            VerificationDto preview,
            int unacknowledgedWarnings = 0)
        {
            // Any other state returns this one refusal alone, so pending, validation and
            // verification reasons are not reported until the state allows finalise.
            if (state != BundleState.Drafted && state != BundleState.Reverted)
            {
                return new[] { new RefusalDto { ReasonKey = "notFinalisable" } };
            }

            var refusals = new List<RefusalDto>();
            if (pendingLeft > 0)
                refusals.Add(new RefusalDto { ReasonKey = "pendingLeft", Params = new Dictionary<string, object?> { ["count"] = pendingLeft } });
            if (validationErrors > 0)
                refusals.Add(new RefusalDto { ReasonKey = "validationErrors", Params = new Dictionary<string, object?> { ["count"] = validationErrors } });
            // An unacknowledged validation WARNING must also block finalise;
            // the operator clears it via the Acknowledge lifecycle action.
            if (unacknowledgedWarnings > 0)
                refusals.Add(new RefusalDto { ReasonKey = "warningsUnacknowledged", Params = new Dictionary<string, object?> { ["count"] = unacknowledgedWarnings } });
            // A missing verification counts as stale. Only Failed blocks here, so any other status
            // passes.
            if (preview is null)
            {
                refusals.Add(new RefusalDto { ReasonKey = "previewStale" });
            }
            else if (preview.Status == VerificationStatus.Failed)
            {
                refusals.Add(new RefusalDto { ReasonKey = "verificationFailed" });
            }
            // An empty list means the bundle may be finalised; reasons keep a fixed order:
            // pending, errors, warnings, verification.
            return refusals;
        }
    }
}
