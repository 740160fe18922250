// Declared nowhere in the product's code: written from its caller (115 UpdateSyslogServerSettingParam).
// Checks a list property of a posted model: IsRequired refuses a missing or empty list; with 099's
// (IOC files) ValidationType/MinimumLength/MaximumLength each entry must be of that type and length.
using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared
{
    public class CollectionValidationAttribute : ValidationAttribute
    {
        public bool IsRequired { get; set; }

        public System.Type ValidationType { get; set; }
        public int MaximumLength { get; set; }
        public int MinimumLength { get; set; }

        public override bool IsValid(object value)
        {
            if (IsRequired && !(value is ICollection list && list.Count > 0))
                return false;
            if (ValidationType != null && value is IEnumerable items)
                foreach (object item in items)
                    if (!ValidationType.IsInstanceOfType(item) || (item is string s
                        && (s.Length < MinimumLength || (MaximumLength > 0 && s.Length > MaximumLength))))
                        return false;
            return true;
        }
    }
}
