/*
 * Accepts only the uppercase letters A, U, C and G and spaces. T, lowercase bases or any other
 * character fail with the localized RNA invalid-character message, and an empty string passes
 * because All holds when there are no characters.
 */
namespace Pegasus.Client.Modules.NucleicAcid
{
    using Pegasus.Client.Core.Resources.Localization;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Controls;

    public class RnaSequenceValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string stringValue = value as string;
            var validChars = new List<char> { 'A', 'U', 'C', 'G', ' ' };
            bool isValid = stringValue.ToCharArray().ToList().All(c => validChars.Contains(c));
            return new ValidationResult(isValid, isValid ? string.Empty : Strings.RnaSequenceContainersInvalidChar);
        }
    }
}
