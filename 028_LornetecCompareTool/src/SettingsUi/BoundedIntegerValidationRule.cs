/*
 * Validates WPF input text as an integer within the inclusive range Min to Max, and returns a
 * localized failure message for text that does not parse or falls outside the range.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Lornetec.Culture;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.SettingsUi
{
    internal class BoundedIntegerValidationRule : ValidationRule
    {
        public int Min { get; set; }
        public int Max { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value is not string str || str.IsNullOrEmpty())
                return ValidationResult.ValidResult;

            if (!int.TryParse(str, out int result))
                return new ValidationResult(false, Lornetec.Culture.Messages.Validation_NotInteger);

            // With Min 1 and Max 10, "10" passes and "11" fails; blank, null or non-string input
            // has already passed above.
            if (result < Min || result > Max)
                return new ValidationResult(false,
                    string.Format(CultureInfo.CurrentCulture, Lornetec.Culture.Messages.Validation_NumberInRange_Format, Min, Max));

            return ValidationResult.ValidResult;
        }
    }
}
