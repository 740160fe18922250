namespace NormeDex.ResourceEx {
    internal partial class MSReportTemplates {

        internal static string network_minority_report_summary_risks_DHCP {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_DHCP", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_direction {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_direction", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_DNS {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_DNS", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_Frad {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_Frad", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_FTP {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_FTP", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_HTTP {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_HTTP", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_ICMP {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_ICMP", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_IM {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_IM", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_InB {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_InB", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_IRC {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_IRC", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_KnwR {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_KnwR", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_LDAP {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_LDAP", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_ND {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_ND", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_Oth {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_Oth", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_OutB {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_OutB", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_P2P {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_P2P", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_POP3 {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_POP3", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_RA {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_RA", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_risktype {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_risktype", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_SG {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_SG", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_SMTP {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_SMTP", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_SNMP {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_SNMP", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_SQL {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_SQL", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_TCP {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_TCP", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_TFTP {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_TFTP", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_Title {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_Title", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_Total {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_Total", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_UDP {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_UDP", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_Unk {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_Unk", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_UnkR {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_UnkR", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_VM {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_VM", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_WM {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_WM", resourceCulture);
            }
        }
        
        internal static string Network_NVW_policy_violate_DateFormat {
            get {
                return ResourceManager.GetString("Network_NVW_policy_violate_DateFormat", resourceCulture);
            }
        }
        
        internal static string Network_NVW_policy_violate_DateRange {
            get {
                return ResourceManager.GetString("Network_NVW_policy_violate_DateRange", resourceCulture);
            }
        }
        
        internal static string Network_NVW_policy_violate_ND {
            get {
                return ResourceManager.GetString("Network_NVW_policy_violate_ND", resourceCulture);
            }
        }
        
        internal static string Network_NVW_policy_violate_PVR {
            get {
                return ResourceManager.GetString("Network_NVW_policy_violate_PVR", resourceCulture);
            }
        }
        
        internal static string Network_NVW_policy_violate_RepByDay {
            get {
                return ResourceManager.GetString("Network_NVW_policy_violate_RepByDay", resourceCulture);
            }
        }
        
        internal static string Network_NVW_policy_violate_RepByMonth {
            get {
                return ResourceManager.GetString("Network_NVW_policy_violate_RepByMonth", resourceCulture);
            }
        }
        
        internal static string Network_NVW_policy_violate_RepByWeek {
            get {
                return ResourceManager.GetString("Network_NVW_policy_violate_RepByWeek", resourceCulture);
            }
        }
        
        internal static string Network_NVW_policy_violate_SumVio {
            get {
                return ResourceManager.GetString("Network_NVW_policy_violate_SumVio", resourceCulture);
            }
        }
        
        internal static string Network_NVW_policy_violate_Title {
            get {
                return ResourceManager.GetString("Network_NVW_policy_violate_Title", resourceCulture);
            }
        }
        
        internal static string Network_NVW_policy_violate_TL {
            get {
                return ResourceManager.GetString("Network_NVW_policy_violate_TL", resourceCulture);
            }
        }
        
        internal static string Network_NVW_services_violate_DateFormat {
            get {
                return ResourceManager.GetString("Network_NVW_services_violate_DateFormat", resourceCulture);
            }
        }
        
        internal static string Network_NVW_services_violate_DateRange {
            get {
                return ResourceManager.GetString("Network_NVW_services_violate_DateRange", resourceCulture);
            }
        }
        
        internal static string Network_NVW_services_violate_ND {
            get {
                return ResourceManager.GetString("Network_NVW_services_violate_ND", resourceCulture);
            }
        }
        
        internal static string Network_NVW_services_violate_PVR {
            get {
                return ResourceManager.GetString("Network_NVW_services_violate_PVR", resourceCulture);
            }
        }
        
        internal static string Network_NVW_services_violate_RepByDay {
            get {
                return ResourceManager.GetString("Network_NVW_services_violate_RepByDay", resourceCulture);
            }
        }
        
        internal static string Network_NVW_services_violate_RepByMonth {
            get {
                return ResourceManager.GetString("Network_NVW_services_violate_RepByMonth", resourceCulture);
            }
        }
        
        internal static string Network_NVW_services_violate_RepByWeek {
            get {
                return ResourceManager.GetString("Network_NVW_services_violate_RepByWeek", resourceCulture);
            }
        }
        
        internal static string Network_NVW_services_violate_SumVio {
            get {
                return ResourceManager.GetString("Network_NVW_services_violate_SumVio", resourceCulture);
            }
        }
        
        internal static string Network_NVW_services_violate_Title {
            get {
                return ResourceManager.GetString("Network_NVW_services_violate_Title", resourceCulture);
            }
        }
        
        internal static string Network_NVW_services_violate_TL {
            get {
                return ResourceManager.GetString("Network_NVW_services_violate_TL", resourceCulture);
            }
        }
        
        internal static string Network_NVW_top_n_services_violate_ {
            get {
                return ResourceManager.GetString("Network_NVW_top_n_services_violate_", resourceCulture);
            }
        }
        
        internal static string Network_NVW_top_n_services_violate_DateFormat {
            get {
                return ResourceManager.GetString("Network_NVW_top_n_services_violate_DateFormat", resourceCulture);
            }
        }
        
        internal static string Network_NVW_top_n_services_violate_DateRange {
            get {
                return ResourceManager.GetString("Network_NVW_top_n_services_violate_DateRange", resourceCulture);
            }
        }
        
        internal static string Network_NVW_top_n_services_violate_header {
            get {
                return ResourceManager.GetString("Network_NVW_top_n_services_violate_header", resourceCulture);
            }
        }
        
        internal static string Network_NVW_top_n_services_violate_HN {
            get {
                return ResourceManager.GetString("Network_NVW_top_n_services_violate_HN", resourceCulture);
            }
        }
        
        internal static string Network_NVW_top_n_services_violate_IP {
            get {
                return ResourceManager.GetString("Network_NVW_top_n_services_violate_IP", resourceCulture);
            }
        }
        
        internal static string Network_NVW_top_n_services_violate_MAC {
            get {
                return ResourceManager.GetString("Network_NVW_top_n_services_violate_MAC", resourceCulture);
            }
        }
        
        internal static string Network_NVW_top_n_services_violate_ND {
            get {
                return ResourceManager.GetString("Network_NVW_top_n_services_violate_ND", resourceCulture);
            }
        }
        
        internal static string Network_NVW_top_n_services_violate_Title {
            get {
                return ResourceManager.GetString("Network_NVW_top_n_services_violate_Title", resourceCulture);
            }
        }
        
        internal static string Network_NVW_top_n_services_violate_UN {
            get {
                return ResourceManager.GetString("Network_NVW_top_n_services_violate_UN", resourceCulture);
            }
        }
        
        internal static string Network_NVW_top_n_services_violate_VC {
            get {
                return ResourceManager.GetString("Network_NVW_top_n_services_violate_VC", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_CN {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_CN", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_DateFormat {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_DateFormat", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_GenOn {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_GenOn", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_IssBy {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_IssBy", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_NA {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_NA", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_ND {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_ND", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_NTKD {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_NTKD", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_NTKDIA64 {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_NTKDIA64", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_NTKDx64 {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_NTKDx64", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_Off {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_Off", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_OffCliOut {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_OffCliOut", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_On {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_On", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_OnCliOut {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_OnCliOut", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_PF {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_PF", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_Prgm {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_Prgm", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_Roam {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_Roam", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_SE {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_SE", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_SET {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_SET", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_Status {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_Status", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_Summ {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_Summ", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_Text_Date_Range {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_Text_Date_Range", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_TimeFormat {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_TimeFormat", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_Title {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_Title", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_TotalOut {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_TotalOut", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_Unk {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_Unk", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentNonCurrent_VxD {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentNonCurrent_VxD", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_CN {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_CN", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_DateFormat {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_DateFormat", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_GenOn {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_GenOn", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_IssBy {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_IssBy", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_NA {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_NA", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_ND {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_ND", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_NTKD {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_NTKD", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_NTKDIA64 {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_NTKDIA64", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_NTKDx64 {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_NTKDx64", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_Off {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_Off", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_OffCliCur {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_OffCliCur", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_OffCliOut {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_OffCliOut", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_On {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_On", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_OnCliCur {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_OnCliCur", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_OnCliOut {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_OnCliOut", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_PF {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_PF", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_Prgm {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_Prgm", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_Roam {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_Roam", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_RoamCli {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_RoamCli", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_SE {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_SE", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_SET {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_SET", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_Status {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_Status", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_Summ {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_Summ", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_Text_Date_Range {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_Text_Date_Range", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_TimeFormat {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_TimeFormat", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_Title {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_Title", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_TotalOut {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_TotalOut", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_Unk {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_Unk", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_UnkCli {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_UnkCli", resourceCulture);
            }
        }
        
        internal static string OfficeScanDeploymentStatus_VxD {
            get {
                return ResourceManager.GetString("OfficeScanDeploymentStatus_VxD", resourceCulture);
            }
        }
        
        internal static string OfficeScanReport_chart_Title {
            get {
                return ResourceManager.GetString("OfficeScanReport_chart_Title", resourceCulture);
            }
        }
        
        internal static string OfficeScanReport_CN {
            get {
                return ResourceManager.GetString("OfficeScanReport_CN", resourceCulture);
            }
        }
        
        internal static string OfficeScanReport_DateFormat {
            get {
                return ResourceManager.GetString("OfficeScanReport_DateFormat", resourceCulture);
            }
        }
        
        internal static string OfficeScanReport_DTFormat {
            get {
                return ResourceManager.GetString("OfficeScanReport_DTFormat", resourceCulture);
            }
        }
        
        internal static string OfficeScanReport_EV {
            get {
                return ResourceManager.GetString("OfficeScanReport_EV", resourceCulture);
            }
        }
        
        internal static string OfficeScanReport_GenOn {
            get {
                return ResourceManager.GetString("OfficeScanReport_GenOn", resourceCulture);
            }
        }
        
        internal static string OfficeScanReport_GT {
            get {
                return ResourceManager.GetString("OfficeScanReport_GT", resourceCulture);
            }
        }
        
        internal static string OfficeScanReport_IssBy {
            get {
                return ResourceManager.GetString("OfficeScanReport_IssBy", resourceCulture);
            }
        }
        
        internal static string OfficeScanReport_ND {
            get {
                return ResourceManager.GetString("OfficeScanReport_ND", resourceCulture);
            }
        }
        
        internal static string OfficeScanReport_NoV {
            get {
                return ResourceManager.GetString("OfficeScanReport_NoV", resourceCulture);
            }
        }
        
        internal static string OfficeScanReport_OSS {
            get {
                return ResourceManager.GetString("OfficeScanReport_OSS", resourceCulture);
            }
        }
        
        internal static string OfficeScanReport_PNo {
            get {
                return ResourceManager.GetString("OfficeScanReport_PNo", resourceCulture);
            }
        }
        
        internal static string OfficeScanReport_SN {
            get {
                return ResourceManager.GetString("OfficeScanReport_SN", resourceCulture);
            }
        }
        
        internal static string OfficeScanReport_Text_Date_Range {
            get {
                return ResourceManager.GetString("OfficeScanReport_Text_Date_Range", resourceCulture);
            }
        }
        
        internal static string OfficeScanReport_TimeFormat {
            get {
                return ResourceManager.GetString("OfficeScanReport_TimeFormat", resourceCulture);
            }
        }
        
        internal static string OfficeScanReport_Title {
            get {
                return ResourceManager.GetString("OfficeScanReport_Title", resourceCulture);
            }
        }
        
        internal static string ops_virus_chart_legend_dcs {
            get {
                return ResourceManager.GetString("ops_virus_chart_legend_dcs", resourceCulture);
            }
        }
        
        internal static string ops_virus_chart_legend_scanengine {
            get {
                return ResourceManager.GetString("ops_virus_chart_legend_scanengine", resourceCulture);
            }
        }
        
        internal static string ops_virus_chart_legend_total {
            get {
                return ResourceManager.GetString("ops_virus_chart_legend_total", resourceCulture);
            }
        }
        
        internal static string ops_virus_date_format {
            get {
                return ResourceManager.GetString("ops_virus_date_format", resourceCulture);
            }
        }
        
        internal static string ops_virus_date_range {
            get {
                return ResourceManager.GetString("ops_virus_date_range", resourceCulture);
            }
        }
        
        internal static string ops_virus_Title {
            get {
                return ResourceManager.GetString("ops_virus_Title", resourceCulture);
            }
        }
        
        internal static string ops_virus_virus_name {
            get {
                return ResourceManager.GetString("ops_virus_virus_name", resourceCulture);
            }
        }
        
        internal static string overall_comparative_dcs_line_date_range {
            get {
                return ResourceManager.GetString("overall_comparative_dcs_line_date_range", resourceCulture);
            }
        }
        
        internal static string overall_comparative_dcs_line_DateFormat {
            get {
                return ResourceManager.GetString("overall_comparative_dcs_line_DateFormat", resourceCulture);
            }
        }
        
        internal static string overall_comparative_dcs_line_legend_cleaned {
            get {
                return ResourceManager.GetString("overall_comparative_dcs_line_legend_cleaned", resourceCulture);
            }
        }
        
        internal static string overall_comparative_dcs_line_legend_infected {
            get {
                return ResourceManager.GetString("overall_comparative_dcs_line_legend_infected", resourceCulture);
            }
        }
        
        internal static string overall_comparative_dcs_line_No_Data {
            get {
                return ResourceManager.GetString("overall_comparative_dcs_line_No_Data", resourceCulture);
            }
        }
        
        internal static string overall_comparative_dcs_line_RepByDay {
            get {
                return ResourceManager.GetString("overall_comparative_dcs_line_RepByDay", resourceCulture);
            }
        }
        
        internal static string overall_comparative_dcs_line_RepByMonth {
            get {
                return ResourceManager.GetString("overall_comparative_dcs_line_RepByMonth", resourceCulture);
            }
        }
        
        internal static string overall_comparative_dcs_line_RepByWeek {
            get {
                return ResourceManager.GetString("overall_comparative_dcs_line_RepByWeek", resourceCulture);
            }
        }
        
        internal static string overall_comparative_dcs_line_title {
            get {
                return ResourceManager.GetString("overall_comparative_dcs_line_title", resourceCulture);
            }
        }
        
        internal static string overall_comparative_dcs_line_top {
            get {
                return ResourceManager.GetString("overall_comparative_dcs_line_top", resourceCulture);
            }
        }
        
        internal static string overall_comparative_dcs_line_x {
            get {
                return ResourceManager.GetString("overall_comparative_dcs_line_x", resourceCulture);
            }
        }
        
        internal static string overall_comparative_dcs_line_y {
            get {
                return ResourceManager.GetString("overall_comparative_dcs_line_y", resourceCulture);
            }
        }
        
        internal static string overall_comparative_spam_line_date_range {
            get {
                return ResourceManager.GetString("overall_comparative_spam_line_date_range", resourceCulture);
            }
        }
        
        internal static string overall_comparative_spam_line_DateFormat {
            get {
                return ResourceManager.GetString("overall_comparative_spam_line_DateFormat", resourceCulture);
            }
        }
        
        internal static string overall_comparative_spam_line_No_Data {
            get {
                return ResourceManager.GetString("overall_comparative_spam_line_No_Data", resourceCulture);
            }
        }
        
        internal static string overall_comparative_spam_line_RepByDay {
            get {
                return ResourceManager.GetString("overall_comparative_spam_line_RepByDay", resourceCulture);
            }
        }
        
        internal static string overall_comparative_spam_line_RepByMonth {
            get {
                return ResourceManager.GetString("overall_comparative_spam_line_RepByMonth", resourceCulture);
            }
        }
        
        internal static string overall_comparative_spam_line_RepByWeek {
            get {
                return ResourceManager.GetString("overall_comparative_spam_line_RepByWeek", resourceCulture);
            }
        }
        
        internal static string overall_comparative_spam_line_title {
            get {
                return ResourceManager.GetString("overall_comparative_spam_line_title", resourceCulture);
            }
        }
        
        internal static string overall_comparative_spam_line_top {
            get {
                return ResourceManager.GetString("overall_comparative_spam_line_top", resourceCulture);
            }
        }
        
        internal static string overall_comparative_spam_line_x {
            get {
                return ResourceManager.GetString("overall_comparative_spam_line_x", resourceCulture);
            }
        }
        
        internal static string overall_comparative_spam_line_y {
            get {
                return ResourceManager.GetString("overall_comparative_spam_line_y", resourceCulture);
            }
        }
        
        internal static string overall_comparative_spyware_line_date_range {
            get {
                return ResourceManager.GetString("overall_comparative_spyware_line_date_range", resourceCulture);
            }
        }
        
        internal static string overall_comparative_spyware_line_DateFormat {
            get {
                return ResourceManager.GetString("overall_comparative_spyware_line_DateFormat", resourceCulture);
            }
        }
        
        internal static string overall_comparative_spyware_line_No_Data {
            get {
                return ResourceManager.GetString("overall_comparative_spyware_line_No_Data", resourceCulture);
            }
        }
        
        internal static string overall_comparative_spyware_line_RepByDay {
            get {
                return ResourceManager.GetString("overall_comparative_spyware_line_RepByDay", resourceCulture);
            }
        }
        
        internal static string overall_comparative_spyware_line_RepByMonth {
            get {
                return ResourceManager.GetString("overall_comparative_spyware_line_RepByMonth", resourceCulture);
            }
        }
        
        internal static string overall_comparative_spyware_line_RepByWeek {
            get {
                return ResourceManager.GetString("overall_comparative_spyware_line_RepByWeek", resourceCulture);
            }
        }
        
        internal static string overall_comparative_spyware_line_title {
            get {
                return ResourceManager.GetString("overall_comparative_spyware_line_title", resourceCulture);
            }
        }
        
        internal static string overall_comparative_spyware_line_top {
            get {
                return ResourceManager.GetString("overall_comparative_spyware_line_top", resourceCulture);
            }
        }
        
        internal static string overall_comparative_spyware_line_x {
            get {
                return ResourceManager.GetString("overall_comparative_spyware_line_x", resourceCulture);
            }
        }
        
        internal static string overall_comparative_spyware_line_y {
            get {
                return ResourceManager.GetString("overall_comparative_spyware_line_y", resourceCulture);
            }
        }
        
        internal static string overall_comparative_virus_line_date_range {
            get {
                return ResourceManager.GetString("overall_comparative_virus_line_date_range", resourceCulture);
            }
        }
        
        internal static string overall_comparative_virus_line_DateFormat {
            get {
                return ResourceManager.GetString("overall_comparative_virus_line_DateFormat", resourceCulture);
            }
        }
        
        internal static string overall_comparative_virus_line_No_Data {
            get {
                return ResourceManager.GetString("overall_comparative_virus_line_No_Data", resourceCulture);
            }
        }
        
        internal static string overall_comparative_virus_line_RepByDay {
            get {
                return ResourceManager.GetString("overall_comparative_virus_line_RepByDay", resourceCulture);
            }
        }
        
        internal static string overall_comparative_virus_line_RepByMonth {
            get {
                return ResourceManager.GetString("overall_comparative_virus_line_RepByMonth", resourceCulture);
            }
        }
    }
}
