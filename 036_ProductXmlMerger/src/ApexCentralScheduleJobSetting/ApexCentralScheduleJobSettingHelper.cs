/*
 * Deserializes any XML file into the type given as T, reading the whole file into a string first;
 * a file whose root or content does not match T makes Deserialize throw.
 */
using System.IO;
using System.Xml.Serialization;

namespace ProductXmlMerger.ApexCentralScheduleJobSetting
{
    public class ApexCentralScheduleJobSettingHelper
    {
        public T ReadFromFile<T>(string filePath)
        {
            T scheduleJobSetting;
            using (StringReader srTextReader =  new StringReader(File.ReadAllText(filePath)))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                scheduleJobSetting = (T)serializer.Deserialize(srTextReader);
            }

            return scheduleJobSetting;
        }
    }
}
