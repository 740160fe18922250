/*
 * Carries a job schedule's cron_exp attribute as raw text; nothing here parses or checks the
 * expression.
 */
namespace ProductXmlMerger.CMEFScheduleJob
{
    /// <summary>
    /// Anonymous type: it gets no named schema type of its own.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class ScheduleJobSettingJobSchedule
    {

        private string cron_expField;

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
    }
}
