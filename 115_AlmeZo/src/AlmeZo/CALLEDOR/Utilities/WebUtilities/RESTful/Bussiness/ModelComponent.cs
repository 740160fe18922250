// Declared nowhere in the product's code: written from its caller (115 SyslogServerSettingService).
// Reads a posted JSON body into the model and checks its data annotations (all properties); a list
// model (099 IOC uploads) has each entry checked, the failing ones by index in CollectionError.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness
{
    public class ModelComponent
    {
        public Dictionary<int, List<ValidationResult>> CollectionError { get; } = new Dictionary<int, List<ValidationResult>>();

        /// <summary>False (model null) when the JSON does not read; false when an annotation refuses the model.</summary>
        public bool TryValidate<T>(string json, out T model) where T : class
        {
            try
            {
                model = JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException)
            {
                model = null;
            }
            if (model is System.Collections.IList items)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    List<ValidationResult> errors = new List<ValidationResult>();
                    if (items[i] == null || !Validator.TryValidateObject(items[i], new ValidationContext(items[i]), errors, true))
                        CollectionError[i] = errors;
                }
                return CollectionError.Count == 0;
            }
            return model != null && Validator.TryValidateObject(model, new ValidationContext(model), new List<ValidationResult>(), true);
        }
    }
}
