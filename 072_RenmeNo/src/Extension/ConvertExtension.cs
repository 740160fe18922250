// Conversion helpers of the engine (JSON, XML, masking, formatting), written from their callers.
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace RenmeNo.Extension
{
    public static class ConvertExtension
    {
        /// <summary>JSON text of the object.</summary>
        public static string JsonConvertTo<T>(this T obj) { return JsonConvert.SerializeObject(obj); }

        /// <summary>The object read from JSON text.</summary>
        public static T JsonConvertTo<T>(this string json) { return JsonConvert.DeserializeObject<T>(json); }

        /// <summary>The object read from the XML file at this path; default when it can't be read.</summary>
        public static T XmlByNetDeserialize<T>(this string path)
        {
            try
            {
                using (var stream = File.OpenRead(path))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
            catch (System.Exception) { return default(T); }
        }

        /// <summary>A secret for the log: every character replaced by '*'.</summary>
        public static string Mask(this string text) { return new string('*', (text ?? string.Empty).Length); }
    }
}
