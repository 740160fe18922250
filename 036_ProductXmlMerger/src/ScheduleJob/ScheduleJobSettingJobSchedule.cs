/*
 * Holds a job's cron_exp, interval and start_time settings as plain strings that XmlSerializer
 * maps to and from XML attributes of the same names, with no parsing or checking of their values.
 */
namespace ProductXmlMerger.ScheduleJob
{
    /// <summary>
    /// With AnonymousType set, the serializer gives this class no named schema type, so it appears
    /// only as the content of the element its owner maps it to.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class ScheduleJobSettingJobSchedule
    {
        
        private string cron_expField;
        
        private string intervalField;
        
        private string start_timeField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string cron_exp
        {
            get
            {
                return this.cron_expField;
            }
            set
            {
                this.cron_expField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string interval
        {
            get
            {
                return this.intervalField;
            }
            set
            {
                this.intervalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string start_time
        {
            get
            {
                return this.start_timeField;
            }
            set
            {
                this.start_timeField = value;
            }
        }
    }
}
