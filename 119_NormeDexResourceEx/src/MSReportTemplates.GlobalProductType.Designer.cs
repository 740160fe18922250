namespace NormeDex.ResourceEx {
   
   
    internal partial class MSReportTemplates {
        
        internal static string gateway_top_n_spyware_bar_detail_No_Data {
            get {
                return ResourceManager.GetString("gateway_top_n_spyware_bar_detail_No_Data", resourceCulture);
            }
        }
        
        internal static string gateway_top_n_spyware_bar_detail_title {
            get {
                return ResourceManager.GetString("gateway_top_n_spyware_bar_detail_title", resourceCulture);
            }
        }
        
        internal static string gateway_top_n_spyware_bar_detail_TopN {
            get {
                return ResourceManager.GetString("gateway_top_n_spyware_bar_detail_TopN", resourceCulture);
            }
        }
        
        internal static string gateway_top_n_spyware_bar_detail_x {
            get {
                return ResourceManager.GetString("gateway_top_n_spyware_bar_detail_x", resourceCulture);
            }
        }
        
        internal static string gateway_top_n_spyware_bar_detail_y {
            get {
                return ResourceManager.GetString("gateway_top_n_spyware_bar_detail_y", resourceCulture);
            }
        }
        
        internal static string gateway_top_n_virus_bar_detail_chart_x_axis_title {
            get {
                return ResourceManager.GetString("gateway_top_n_virus_bar_detail_chart_x_axis_title", resourceCulture);
            }
        }
        
        internal static string gateway_top_n_virus_bar_detail_chart_y_axis_title {
            get {
                return ResourceManager.GetString("gateway_top_n_virus_bar_detail_chart_y_axis_title", resourceCulture);
            }
        }
        
        internal static string gateway_top_n_virus_bar_detail_date_format {
            get {
                return ResourceManager.GetString("gateway_top_n_virus_bar_detail_date_format", resourceCulture);
            }
        }
        
        internal static string gateway_top_n_virus_bar_detail_date_range {
            get {
                return ResourceManager.GetString("gateway_top_n_virus_bar_detail_date_range", resourceCulture);
            }
        }
        
        internal static string gateway_top_n_virus_bar_detail_header {
            get {
                return ResourceManager.GetString("gateway_top_n_virus_bar_detail_header", resourceCulture);
            }
        }
        
        internal static string gateway_top_n_virus_bar_detail_ND {
            get {
                return ResourceManager.GetString("gateway_top_n_virus_bar_detail_ND", resourceCulture);
            }
        }
        
        internal static string gateway_top_n_virus_bar_detail_table_column_detected_by {
            get {
                return ResourceManager.GetString("gateway_top_n_virus_bar_detail_table_column_detected_by", resourceCulture);
            }
        }
        
        internal static string gateway_top_n_virus_bar_detail_table_column_number_of_infections {
            get {
                return ResourceManager.GetString("gateway_top_n_virus_bar_detail_table_column_number_of_infections", resourceCulture);
            }
        }
        
        internal static string gateway_top_n_virus_bar_detail_table_column_virus_name {
            get {
                return ResourceManager.GetString("gateway_top_n_virus_bar_detail_table_column_virus_name", resourceCulture);
            }
        }
        
        internal static string gateway_top_n_virus_bar_detail_Title {
            get {
                return ResourceManager.GetString("gateway_top_n_virus_bar_detail_Title", resourceCulture);
            }
        }
        
        internal static string gateway_virus_pie_detail_chart_summary_total_action_failed {
            get {
                return ResourceManager.GetString("gateway_virus_pie_detail_chart_summary_total_action_failed", resourceCulture);
            }
        }
        
        internal static string gateway_virus_pie_detail_chart_summary_total_action_failed_percent {
            get {
                return ResourceManager.GetString("gateway_virus_pie_detail_chart_summary_total_action_failed_percent", resourceCulture);
            }
        }
        
        internal static string gateway_virus_pie_detail_chart_summary_total_action_successful {
            get {
                return ResourceManager.GetString("gateway_virus_pie_detail_chart_summary_total_action_successful", resourceCulture);
            }
        }
        
        internal static string gateway_virus_pie_detail_chart_summary_total_action_successful_percent {
            get {
                return ResourceManager.GetString("gateway_virus_pie_detail_chart_summary_total_action_successful_percent", resourceCulture);
            }
        }
        
        internal static string gateway_virus_pie_detail_chart_summary_total_virus_infections {
            get {
                return ResourceManager.GetString("gateway_virus_pie_detail_chart_summary_total_virus_infections", resourceCulture);
            }
        }
        
        internal static string gateway_virus_pie_detail_date_format {
            get {
                return ResourceManager.GetString("gateway_virus_pie_detail_date_format", resourceCulture);
            }
        }
        
        internal static string gateway_virus_pie_detail_date_range {
            get {
                return ResourceManager.GetString("gateway_virus_pie_detail_date_range", resourceCulture);
            }
        }
        
        internal static string gateway_virus_pie_detail_header {
            get {
                return ResourceManager.GetString("gateway_virus_pie_detail_header", resourceCulture);
            }
        }
        
        internal static string gateway_virus_pie_detail_ND {
            get {
                return ResourceManager.GetString("gateway_virus_pie_detail_ND", resourceCulture);
            }
        }
        
        internal static string gateway_virus_pie_detail_table_column_detected_by {
            get {
                return ResourceManager.GetString("gateway_virus_pie_detail_table_column_detected_by", resourceCulture);
            }
        }
        
        internal static string gateway_virus_pie_detail_table_column_number_of_action_failed {
            get {
                return ResourceManager.GetString("gateway_virus_pie_detail_table_column_number_of_action_failed", resourceCulture);
            }
        }
        
        internal static string gateway_virus_pie_detail_table_column_number_of_action_successful {
            get {
                return ResourceManager.GetString("gateway_virus_pie_detail_table_column_number_of_action_successful", resourceCulture);
            }
        }
        
        internal static string gateway_virus_pie_detail_table_column_number_of_infections {
            get {
                return ResourceManager.GetString("gateway_virus_pie_detail_table_column_number_of_infections", resourceCulture);
            }
        }
        
        internal static string gateway_virus_pie_detail_table_total {
            get {
                return ResourceManager.GetString("gateway_virus_pie_detail_table_total", resourceCulture);
            }
        }
        
        internal static string gateway_virus_pie_detail_Title {
            get {
                return ResourceManager.GetString("gateway_virus_pie_detail_Title", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_ActiveUpdate {
            get {
                return ResourceManager.GetString("Global_ProductType_ActiveUpdate", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_AntiSpyware_Enterprise_Edition {
            get {
                return ResourceManager.GetString("Global_ProductType_AntiSpyware_Enterprise_Edition", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Child_Control_Manager_Server {
            get {
                return ResourceManager.GetString("Global_ProductType_Child_Control_Manager_Server", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Control_Manager_Agent {
            get {
                return ResourceManager.GetString("Global_ProductType_Control_Manager_Agent", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Control_Manager_Server {
            get {
                return ResourceManager.GetString("Global_ProductType_Control_Manager_Server", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Damage_Cleanup_Services {
            get {
                return ResourceManager.GetString("Global_ProductType_Damage_Cleanup_Services", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Database_Protect_for_Linux {
            get {
                return ResourceManager.GetString("Global_ProductType_Database_Protect_for_Linux", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Deep_Discovery_Inspector {
            get {
                return ResourceManager.GetString("Global_ProductType_Deep_Discovery_Inspector", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Demo_Product {
            get {
                return ResourceManager.GetString("Global_ProductType_Demo_Product", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Dr__Soloman_Anti_virus {
            get {
                return ResourceManager.GetString("Global_ProductType_Dr._Soloman_Anti-virus", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_eDoctor_Agent {
            get {
                return ResourceManager.GetString("Global_ProductType_eDoctor_Agent", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_eDoctor_Server {
            get {
                return ResourceManager.GetString("Global_ProductType_eDoctor_Server", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_eManager_for_ScanMail_Exchange {
            get {
                return ResourceManager.GetString("Global_ProductType_eManager_for_ScanMail_Exchange", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Firewall_Management___NetScreen {
            get {
                return ResourceManager.GetString("Global_ProductType_Firewall_Management_-_NetScreen", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_FProt {
            get {
                return ResourceManager.GetString("Global_ProductType_FProt", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Gatelock_for_CE {
            get {
                return ResourceManager.GetString("Global_ProductType_Gatelock_for_CE", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Generic {
            get {
                return ResourceManager.GetString("Global_ProductType_Generic", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Golden_Gate {
            get {
                return ResourceManager.GetString("Global_ProductType_Golden_Gate", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Golden_Gate_for_NT {
            get {
                return ResourceManager.GetString("Global_ProductType_Golden_Gate_for_NT", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Hosted_Email_Security {
            get {
                return ResourceManager.GetString("Global_ProductType_Hosted_Email_Security", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Deep_Discovery_Email_Cloud {
            get {
                return ResourceManager.GetString("Global_ProductType_Deep_Discovery_Email_Cloud", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_HouseCall {
            get {
                return ResourceManager.GetString("Global_ProductType_HouseCall", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_IGSA {
            get {
                return ResourceManager.GetString("Global_ProductType_IGSA", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_IM_Security_for_Microsoft_Live_Communications_Server {
            get {
                return ResourceManager.GetString("Global_ProductType_IM_Security_for_Microsoft_Live_Communications_Server", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Inoculan {
            get {
                return ResourceManager.GetString("Global_ProductType_Inoculan", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Intel_LANProtect {
            get {
                return ResourceManager.GetString("Global_ProductType_Intel_LANProtect", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_InterScan_AppletTrap {
            get {
                return ResourceManager.GetString("Global_ProductType_InterScan_AppletTrap", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_InterScan_eManager {
            get {
                return ResourceManager.GetString("Global_ProductType_InterScan_eManager", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_InterScan_for_NT {
            get {
                return ResourceManager.GetString("Global_ProductType_InterScan_for_NT", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_InterScan_for_SMB_for_NT {
            get {
                return ResourceManager.GetString("Global_ProductType_InterScan_for_SMB_for_NT", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_InterScan_for_Unix {
            get {
                return ResourceManager.GetString("Global_ProductType_InterScan_for_Unix", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_InterScan_Messaging_Security_Appliance {
            get {
                return ResourceManager.GetString("Global_ProductType_InterScan_Messaging_Security_Appliance", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_InterScan_Messaging_Security_Suite_for_NT {
            get {
                return ResourceManager.GetString("Global_ProductType_InterScan_Messaging_Security_Suite_for_NT", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_InterScan_Messaging_Security_Suite_for_Solaris {
            get {
                return ResourceManager.GetString("Global_ProductType_InterScan_Messaging_Security_Suite_for_Solaris", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_InterScan_Messaging_Security_Suite_for_UNIX {
            get {
                return ResourceManager.GetString("Global_ProductType_InterScan_Messaging_Security_Suite_for_UNIX", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_InterScan_Messaging_Security_Virtual_Appliance {
            get {
                return ResourceManager.GetString("Global_ProductType_InterScan_Messaging_Security_Virtual_Appliance", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_InterScan_VirusWall {
            get {
                return ResourceManager.GetString("Global_ProductType_InterScan_VirusWall", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_InterScan_VirusWall_for_Linux {
            get {
                return ResourceManager.GetString("Global_ProductType_InterScan_VirusWall_for_Linux", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_InterScan_VirusWall_Java {
            get {
                return ResourceManager.GetString("Global_ProductType_InterScan_VirusWall_Java", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_InterScan_Web_Security_Suite_for_Appliance {
            get {
                return ResourceManager.GetString("Global_ProductType_InterScan_Web_Security_Suite_for_Appliance", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_InterScan_Web_Security_Suite_for_Linux {
            get {
                return ResourceManager.GetString("Global_ProductType_InterScan_Web_Security_Suite_for_Linux", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_InterScan_Web_Security_Suite_for_NT {
            get {
                return ResourceManager.GetString("Global_ProductType_InterScan_Web_Security_Suite_for_NT", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_InterScan_Web_Security_Suite_for_Solaris {
            get {
                return ResourceManager.GetString("Global_ProductType_InterScan_Web_Security_Suite_for_Solaris", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_InterScan_Web_Security_Virtual_Appliance {
            get {
                return ResourceManager.GetString("Global_ProductType_InterScan_Web_Security_Virtual_Appliance", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_InterScan_WebProtect_for_ICAP {
            get {
                return ResourceManager.GetString("Global_ProductType_InterScan_WebProtect_for_ICAP", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_IS_SEMAIL {
            get {
                return ResourceManager.GetString("Global_ProductType_IS_SEMAIL", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_IS_Y2K_SCANNER {
            get {
                return ResourceManager.GetString("Global_ProductType_IS_Y2K_SCANNER", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_IWSAA {
            get {
                return ResourceManager.GetString("Global_ProductType_IWSAA", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_McAfee_Virus_Scan {
            get {
                return ResourceManager.GetString("Global_ProductType_McAfee_Virus_Scan", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_MOCA {
            get {
                return ResourceManager.GetString("Global_ProductType_MOCA", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_NEC_StarOffice {
            get {
                return ResourceManager.GetString("Global_ProductType_NEC_StarOffice", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Network_VirusWall_1200 {
            get {
                return ResourceManager.GetString("Global_ProductType_Network_VirusWall_1200", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Network_VirusWall_2500 {
            get {
                return ResourceManager.GetString("Global_ProductType_Network_VirusWall_2500", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Network_VirusWall_2500_v2 {
            get {
                return ResourceManager.GetString("Global_ProductType_Network_VirusWall_2500_v2", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Network_VirusWall_Enforcer {
            get {
                return ResourceManager.GetString("Global_ProductType_Network_VirusWall_Enforcer", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Network_VirusWall_Enforcer_1200 {
            get {
                return ResourceManager.GetString("Global_ProductType_Network_VirusWall_Enforcer_1200", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Network_VirusWall_MIPS {
            get {
                return ResourceManager.GetString("Global_ProductType_Network_VirusWall_MIPS", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Nokia_Message_Protector {
            get {
                return ResourceManager.GetString("Global_ProductType_Nokia_Message_Protector", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Norton_Anti_virus {
            get {
                return ResourceManager.GetString("Global_ProductType_Norton_Anti-virus", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_OfficeScan_Corporate_Edition {
            get {
                return ResourceManager.GetString("Global_ProductType_OfficeScan_Corporate_Edition", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_OfficeScan_for_Microsoft_SBS {
            get {
                return ResourceManager.GetString("Global_ProductType_OfficeScan_for_Microsoft_SBS", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Other_Unknown_Competitors {
            get {
                return ResourceManager.GetString("Global_ProductType_Other_Unknown_Competitors", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_PC_cillin_Corporate_Edition {
            get {
                return ResourceManager.GetString("Global_ProductType_PC-cillin_Corporate_Edition", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_PCCILLIN_ISP_CLIENT {
            get {
                return ResourceManager.GetString("Global_ProductType_PCCILLIN_ISP_CLIENT", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_PCCILLIN_ISP_SERVER {
            get {
                return ResourceManager.GetString("Global_ProductType_PCCILLIN_ISP_SERVER", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_PortalProtect {
            get {
                return ResourceManager.GetString("Global_ProductType_PortalProtect", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Reserved_1 {
            get {
                return ResourceManager.GetString("Global_ProductType_Reserved_1", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Reserved_2 {
            get {
                return ResourceManager.GetString("Global_ProductType_Reserved_2", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Reserved_3 {
            get {
                return ResourceManager.GetString("Global_ProductType_Reserved_3", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Reserved4 {
            get {
                return ResourceManager.GetString("Global_ProductType_Reserved4", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Reserved5 {
            get {
                return ResourceManager.GetString("Global_ProductType_Reserved5", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Reserved6 {
            get {
                return ResourceManager.GetString("Global_ProductType_Reserved6", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Reserved7 {
            get {
                return ResourceManager.GetString("Global_ProductType_Reserved7", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_ScanMail_for_ccMail {
            get {
                return ResourceManager.GetString("Global_ProductType_ScanMail_for_ccMail", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_ScanMail_for_Lotus_Domino {
            get {
                return ResourceManager.GetString("Global_ProductType_ScanMail_for_Lotus_Domino", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_ScanMail_for_Microsoft_Exchange {
            get {
                return ResourceManager.GetString("Global_ProductType_ScanMail_for_Microsoft_Exchange", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_ScanMail_for_Microsoft_Mail {
            get {
                return ResourceManager.GetString("Global_ProductType_ScanMail_for_Microsoft_Mail", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_ScanMail_for_OpenMail {
            get {
                return ResourceManager.GetString("Global_ProductType_ScanMail_for_OpenMail", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_ServerProtect_for_EMC {
            get {
                return ResourceManager.GetString("Global_ProductType_ServerProtect_for_EMC", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_ServerProtect_for_Linux {
            get {
                return ResourceManager.GetString("Global_ProductType_ServerProtect_for_Linux", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_ServerProtect_for_NetApp {
            get {
                return ResourceManager.GetString("Global_ProductType_ServerProtect_for_NetApp", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_ServerProtect_for_NT {
            get {
                return ResourceManager.GetString("Global_ProductType_ServerProtect_for_NT", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_ServerProtect_for_NT_SOHO {
            get {
                return ResourceManager.GetString("Global_ProductType_ServerProtect_for_NT_SOHO", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_SWEEP_sophos {
            get {
                return ResourceManager.GetString("Global_ProductType_SWEEP_sophos", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Threat_Discovery_Appliance {
            get {
                return ResourceManager.GetString("Global_ProductType_Threat_Discovery_Appliance", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Total_Discovery_Mitigation_Server {
            get {
                return ResourceManager.GetString("Global_ProductType_Total_Discovery_Mitigation_Server", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_AlmeZo_Deep_Security {
            get {
                return ResourceManager.GetString("Global_ProductType_AlmeZo_Deep_Security", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_AlmeZo_Endpoint_Encryption {
            get {
                return ResourceManager.GetString("Global_ProductType_AlmeZo_Endpoint_Encryption", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_AlmeZo_InterScan_for_Cisco_CSC_SSM_10 {
            get {
                return ResourceManager.GetString("Global_ProductType_AlmeZo_InterScan_for_Cisco_CSC_SSM-10", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_AlmeZo_InterScan_for_Cisco_CSC_SSM_20 {
            get {
                return ResourceManager.GetString("Global_ProductType_AlmeZo_InterScan_for_Cisco_CSC_SSM-20", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_AlmeZo_Mobile_Security {
            get {
                return ResourceManager.GetString("Global_ProductType_AlmeZo_Mobile_Security", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_AlmeZo_Security_for_Mac {
            get {
                return ResourceManager.GetString("Global_ProductType_AlmeZo_Security_for_Mac", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_AlmeZo_Threat_Mitigator {
            get {
                return ResourceManager.GetString("Global_ProductType_AlmeZo_Threat_Mitigator", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Unknown_Product {
            get {
                return ResourceManager.GetString("Global_ProductType_Unknown_Product", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Vulnerability_Assessment {
            get {
                return ResourceManager.GetString("Global_ProductType_Vulnerability_Assessment", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Vulnerability_Protection {
            get {
                return ResourceManager.GetString("Global_ProductType_Vulnerability_Protection", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_WebProtect {
            get {
                return ResourceManager.GetString("Global_ProductType_WebProtect", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Worry_Free_Business_Security_Services {
            get {
                return ResourceManager.GetString("Global_ProductType_Worry_Free_Business_Security_Services", resourceCulture);
            }
        }
        
        internal static string Global_ProductType_Y2K_VIRUS_TECH_SUPPORT_SRV {
            get {
                return ResourceManager.GetString("Global_ProductType_Y2K_VIRUS_TECH_SUPPORT_SRV", resourceCulture);
            }
        }
        
        internal static string mailserver_comparative_spyware_line_date_range {
            get {
                return ResourceManager.GetString("mailserver_comparative_spyware_line_date_range", resourceCulture);
            }
        }
        
        internal static string mailserver_comparative_spyware_line_DateFormat {
            get {
                return ResourceManager.GetString("mailserver_comparative_spyware_line_DateFormat", resourceCulture);
            }
        }
        
        internal static string mailserver_comparative_spyware_line_No_Data {
            get {
                return ResourceManager.GetString("mailserver_comparative_spyware_line_No_Data", resourceCulture);
            }
        }
        
        internal static string mailserver_comparative_spyware_line_RepByDay {
            get {
                return ResourceManager.GetString("mailserver_comparative_spyware_line_RepByDay", resourceCulture);
            }
        }
        
        internal static string mailserver_comparative_spyware_line_RepByMonth {
            get {
                return ResourceManager.GetString("mailserver_comparative_spyware_line_RepByMonth", resourceCulture);
            }
        }
        
        internal static string mailserver_comparative_spyware_line_RepByWeek {
            get {
                return ResourceManager.GetString("mailserver_comparative_spyware_line_RepByWeek", resourceCulture);
            }
        }
        
        internal static string mailserver_comparative_spyware_line_title {
            get {
                return ResourceManager.GetString("mailserver_comparative_spyware_line_title", resourceCulture);
            }
        }
        
        internal static string mailserver_comparative_spyware_line_top {
            get {
                return ResourceManager.GetString("mailserver_comparative_spyware_line_top", resourceCulture);
            }
        }
        
        internal static string mailserver_comparative_spyware_line_x {
            get {
                return ResourceManager.GetString("mailserver_comparative_spyware_line_x", resourceCulture);
            }
        }
        
        internal static string mailserver_comparative_spyware_line_y {
            get {
                return ResourceManager.GetString("mailserver_comparative_spyware_line_y", resourceCulture);
            }
        }
        
        internal static string mailserver_comparative_virus_line_date_range {
            get {
                return ResourceManager.GetString("mailserver_comparative_virus_line_date_range", resourceCulture);
            }
        }
        
        internal static string mailserver_comparative_virus_line_DateFormat {
            get {
                return ResourceManager.GetString("mailserver_comparative_virus_line_DateFormat", resourceCulture);
            }
        }
        
        internal static string mailserver_comparative_virus_line_No_Data {
            get {
                return ResourceManager.GetString("mailserver_comparative_virus_line_No_Data", resourceCulture);
            }
        }
        
        internal static string mailserver_comparative_virus_line_RepByDay {
            get {
                return ResourceManager.GetString("mailserver_comparative_virus_line_RepByDay", resourceCulture);
            }
        }
        
        internal static string mailserver_comparative_virus_line_RepByMonth {
            get {
                return ResourceManager.GetString("mailserver_comparative_virus_line_RepByMonth", resourceCulture);
            }
        }
        
        internal static string mailserver_comparative_virus_line_RepByWeek {
            get {
                return ResourceManager.GetString("mailserver_comparative_virus_line_RepByWeek", resourceCulture);
            }
        }
        
        internal static string mailserver_comparative_virus_line_title {
            get {
                return ResourceManager.GetString("mailserver_comparative_virus_line_title", resourceCulture);
            }
        }
        
        internal static string mailserver_comparative_virus_line_top {
            get {
                return ResourceManager.GetString("mailserver_comparative_virus_line_top", resourceCulture);
            }
        }
        
        internal static string mailserver_comparative_virus_line_x {
            get {
                return ResourceManager.GetString("mailserver_comparative_virus_line_x", resourceCulture);
            }
        }
        
        internal static string mailserver_comparative_virus_line_y {
            get {
                return ResourceManager.GetString("mailserver_comparative_virus_line_y", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_basic_DateFormat {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_DateFormat", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_basic_Deployment_rate_summary_title {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_Deployment_rate_summary_title", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_basic_EngDe {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_EngDe", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_basic_Engine_deploy_title {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_Engine_deploy_title", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_basic_legend_In_Progress {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_legend_In_Progress", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_basic_legend_Successful {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_legend_Successful", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_basic_legend_Unsuccessful {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_legend_Unsuccessful", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_basic_ND {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_ND", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_basic_PatDe {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_PatDe", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_basic_Pattern_deploy_title {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_Pattern_deploy_title", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_basic_Suc {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_Suc", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_basic_summary {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_summary", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_basic_Text_Date_Range {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_Text_Date_Range", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_basic_Text_Engine_Deploy {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_Text_Engine_Deploy", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_basic_Text_In_Progress {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_Text_In_Progress", resourceCulture);
            }
        }
    }
}
