namespace Lornetec.Bind.Text;

/// <summary>What a verification checks a redacted document against.</summary>
public sealed record VerifyRequest(RedactionPlan Plan, CompiledQuery AppliedTerms, TermExemptions TermExempt);
