/*
 * WPF validation rule that fails any value whose text form is empty and passes everything else.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class RequiredValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);
            // Null becomes an empty string, so it fails validation instead of throwing on
            // ToString.
            if (value == null)
                value = string.Empty;
            if (value.ToString().Length <= 0)
                result = new ValidationResult(false, "Minimum of 1 character is required.");
            return result;
        }
    }
}
