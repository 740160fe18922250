/*
 * Holds one MDR task notification as settable properties with no logic, so no counts, times or
 * approval values are checked here.
 */
namespace AlmeZo.CALLEDOR.MDRProcessor.NET
{
    using System;
    using AlmeZo.TMCM.Utilities.WebUtilities;

    public class MDRNotifyData
    {
        public string task_name { get; set; }
        public MDRTargetType target_type { get; set; }
        public string command { get; set; }
        public DateTime pendingexpirationtime { get; set; }
        public int applicables { get; set; }
        public int total { get; set; }
        public APPROVAL_TYPE type { get; set; }
    }
}
