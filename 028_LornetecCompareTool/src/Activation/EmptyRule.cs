/*
 * Checks that a bound value is a non-blank string. When WPF also passes the binding expression, it
 * sends the result and the resolved source property name to the bound data item, if that item
 * implements IValidationRuleRecipient.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Lornetec.CompareTool.Activation;

public class EmptyRule : ValidationRule
{
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        return GetValidationResult(value);
    }

    public override ValidationResult Validate(
        object value,
        CultureInfo cultureInfo,
        BindingExpressionBase owner)
    {
        ValidationResult result = GetValidationResult(value);

        // Requires the owner to be a BindingExpression; any other kind of binding expression fails
        // this cast.
        var bindingExpression = (BindingExpression)owner;

        var propertyName = bindingExpression.ResolvedSourcePropertyName;
        var viewModel = bindingExpression.DataItem;

        if (viewModel != null)
        {
            if (viewModel is IValidationRuleRecipient validationRuleRecipient)
            {
                validationRuleRecipient.OnValidationResult(result, propertyName);
            }
        }

        return result;
    }

    private static ValidationResult GetValidationResult(object? value)
    {
        // The as-cast turns a non-string value into null, so it fails the same way as null, empty
        // or whitespace-only text.
        if (string.IsNullOrWhiteSpace(value as string))
        {
            return new ValidationResult(false, "Your name is required to start a trial.");
        }
        return new ValidationResult(true, null);
    }
}
