// Declared nowhere in the product's code: written from its caller (115 SyslogServerSettingService).
// Reads a posted JSON body into the model and checks its data annotations (all properties).
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness
{
    public class ModelComponent
    {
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
            return model != null && Validator.TryValidateObject(model, new ValidationContext(model), new List<ValidationResult>(), true);
        }
    }
}
