/*
 * Accepts only the uppercase letters A, T, C and G and spaces. Lowercase bases or any other
 * character fail with the localized invalid-character message, and an empty string passes because
 * All is true when there are no characters.
 */
namespace Pegasus.Client.Modules.NucleicAcid
{
    using Pegasus.Client.Core.Resources.Localization;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;
    using System.Globalization;

    public class DnaSequenceValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string stringValue = value as string;
            var validChars = new List<char> { 'A', 'T', 'C', 'G', ' ' };
            bool isValid = stringValue.ToCharArray().ToList().All(c => validChars.Contains(c));
            return new ValidationResult(isValid, isValid ? string.Empty : Strings.DnaSequenceContainersInvalidChar);
        }
    }
}
