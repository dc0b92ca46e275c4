using System.Windows.Controls;

namespace Lornetec.CompareTool.Activation;

/// <summary>
/// A view model that wants the results of the validation rules (<see cref="EmptyRule"/>) bound to
/// its properties, to track per-property errors.
/// </summary>
public interface IValidationRuleRecipient
{
    /// <summary>Called with each validation result of the rule bound to <paramref name="propertyName"/>.</summary>
    void OnValidationResult(ValidationResult result, string propertyName);
}
