// Declared nowhere in the product's code: written from their callers in 099. UIDateTimeConverter (IOCFile.UploadedTime)
// writes a date as the console UI shows it ("yyyy-MM-dd HH:mm:ss") and reads one back.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.Utility
{
    public class UIDateTimeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.Value is DateTime d ? d : DateTime.Parse(Convert.ToString(reader.Value), CultureInfo.InvariantCulture);
        }
    }
}

namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.CommandSharedComponent
{
    /// <summary>Declared nowhere: written from its caller (099 OpenIOCDataService logs its objects as JSON).</summary>
    public static class CommonFunctionHelper
    {
        public static string Obj2Json(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
