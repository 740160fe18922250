// Declared nowhere in the product's code: written from its caller (115 UpdateSyslogServerSettingParam).
// Checks a list property of a posted model: IsRequired refuses a missing or empty list.
using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared
{
    public class CollectionValidationAttribute : ValidationAttribute
    {
        public bool IsRequired { get; set; }

        public override bool IsValid(object value)
        {
            return !IsRequired || (value is ICollection list && list.Count > 0);
        }
    }
}
