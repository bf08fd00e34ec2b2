/*
 * Validation rule that rejects a null value with a "Please, select item" message only while
 * DoValidation is true; otherwise every value passes.
 */
using System.Globalization;
using System.Windows.Controls;

namespace LORRIRIA.GridTrading.ValidationRules
{
    public class ConditionalNullValidationRule : ValidationRule
    {
        public bool DoValidation { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var validationFailed = DoValidation && value == null;

            return new ValidationResult(!validationFailed, validationFailed ? "Please, select item" : null);
        }
    }
}
