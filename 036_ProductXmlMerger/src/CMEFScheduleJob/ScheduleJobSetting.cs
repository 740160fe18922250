using System.Xml.Serialization;

namespace ProductXmlMerger.CMEFScheduleJob
{
    // The CMEFScheduler job list (CMEFSchedulerSetting.xml), same shape as ScheduleJob's; its Schedule holds cron_exp.
    [XmlRoot("ScheduleJobSetting", Namespace = "", IsNullable = false)]
    public class ScheduleJobSetting
    {
        [XmlElement("Job")]
        public ScheduleJobSettingJob[] Job { get; set; }
    }

    public class ScheduleJobSettingJob
    {
        [XmlElement("Schedule")]
        public ScheduleJobSettingJobSchedule Schedule { get; set; }
        [XmlElement("JobStep")]
        public ScheduleJobSettingJobJobStep[] JobStep { get; set; }
        [XmlAttribute] public string id { get; set; }
        [XmlAttribute] public string name { get; set; }
        [XmlAttribute] public string start { get; set; }
    }

    public class ScheduleJobSettingJobJobStep
    {
        [XmlAttribute] public string id { get; set; }
        [XmlAttribute] public string name { get; set; }
        [XmlAttribute] public string type { get; set; }
        [XmlAttribute] public string timeout { get; set; }
        [XmlAttribute] public string on_success_action { get; set; }
        [XmlAttribute] public string on_fail_action { get; set; }
        [XmlAttribute] public string dllName { get; set; }
        [XmlText] public string Value { get; set; }
    }
}
