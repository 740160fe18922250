namespace NormeDex.ResourceEx {
    internal partial class MSReportTemplates {
        
        internal static string DLP_violators_by_sourceIP_tablelist_others {
            get {
                return ResourceManager.GetString("DLP_violators_by_sourceIP_tablelist_others", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_sourceIP_tablelist_title {
            get {
                return ResourceManager.GetString("DLP_violators_by_sourceIP_tablelist_title", resourceCulture);
            }
        }

        internal static string DLP_violators_by_sourceIP_tablelist_total {
            get {
                return ResourceManager.GetString("DLP_violators_by_sourceIP_tablelist_total", resourceCulture);
            }
        }

        internal static string DLP_violators_by_URL_tablelist_DateFormat {
            get {
                return ResourceManager.GetString("DLP_violators_by_URL_tablelist_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_URL_tablelist_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_violators_by_URL_tablelist_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_URL_tablelist_hostname {
            get {
                return ResourceManager.GetString("DLP_violators_by_URL_tablelist_hostname", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_URL_tablelist_incidents {
            get {
                return ResourceManager.GetString("DLP_violators_by_URL_tablelist_incidents", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_URL_tablelist_no_data {
            get {
                return ResourceManager.GetString("DLP_violators_by_URL_tablelist_no_data", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_URL_tablelist_others {
            get {
                return ResourceManager.GetString("DLP_violators_by_URL_tablelist_others", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_URL_tablelist_title {
            get {
                return ResourceManager.GetString("DLP_violators_by_URL_tablelist_title", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_URL_tablelist_total {
            get {
                return ResourceManager.GetString("DLP_violators_by_URL_tablelist_total", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_user_tablelist_DateFormat {
            get {
                return ResourceManager.GetString("DLP_violators_by_user_tablelist_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_user_tablelist_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_violators_by_user_tablelist_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_user_tablelist_hostname {
            get {
                return ResourceManager.GetString("DLP_violators_by_user_tablelist_hostname", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_user_tablelist_incidents {
            get {
                return ResourceManager.GetString("DLP_violators_by_user_tablelist_incidents", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_user_tablelist_no_data {
            get {
                return ResourceManager.GetString("DLP_violators_by_user_tablelist_no_data", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_user_tablelist_others {
            get {
                return ResourceManager.GetString("DLP_violators_by_user_tablelist_others", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_user_tablelist_title {
            get {
                return ResourceManager.GetString("DLP_violators_by_user_tablelist_title", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_user_tablelist_total {
            get {
                return ResourceManager.GetString("DLP_violators_by_user_tablelist_total", resourceCulture);
            }
        }
        
        internal static string EmailVirusInfectionSourceReport_10__date {
            get {
                return ResourceManager.GetString("EmailVirusInfectionSourceReport_10__date", resourceCulture);
            }
        }
        
        internal static string EmailVirusInfectionSourceReport_10__no__of_virus {
            get {
                return ResourceManager.GetString("EmailVirusInfectionSourceReport_10__no._of_virus", resourceCulture);
            }
        }
        
        internal static string EmailVirusInfectionSourceReport_10_all_entities_virus_infection_list {
            get {
                return ResourceManager.GetString("EmailVirusInfectionSourceReport_10_all_entities_virus_infection_list", resourceCulture);
            }
        }
        
        internal static string EmailVirusInfectionSourceReport_10_chart_title {
            get {
                return ResourceManager.GetString("EmailVirusInfectionSourceReport_10_chart_title", resourceCulture);
            }
        }
        
        internal static string EmailVirusInfectionSourceReport_10_DateFormat {
            get {
                return ResourceManager.GetString("EmailVirusInfectionSourceReport_10_DateFormat", resourceCulture);
            }
        }
        
        internal static string EmailVirusInfectionSourceReport_10_daterange {
            get {
                return ResourceManager.GetString("EmailVirusInfectionSourceReport_10_daterange", resourceCulture);
            }
        }
        
        internal static string EmailVirusInfectionSourceReport_10_entity_name {
            get {
                return ResourceManager.GetString("EmailVirusInfectionSourceReport_10_entity_name", resourceCulture);
            }
        }
        
        internal static string EmailVirusInfectionSourceReport_10_generation_time {
            get {
                return ResourceManager.GetString("EmailVirusInfectionSourceReport_10_generation_time", resourceCulture);
            }
        }
        
        internal static string EmailVirusInfectionSourceReport_10_grand_total {
            get {
                return ResourceManager.GetString("EmailVirusInfectionSourceReport_10_grand_total", resourceCulture);
            }
        }
        
        internal static string EmailVirusInfectionSourceReport_10_issued_by {
            get {
                return ResourceManager.GetString("EmailVirusInfectionSourceReport_10_issued_by", resourceCulture);
            }
        }
        
        internal static string EmailVirusInfectionSourceReport_10_no_data {
            get {
                return ResourceManager.GetString("EmailVirusInfectionSourceReport_10_no_data", resourceCulture);
            }
        }
        
        internal static string EmailVirusInfectionSourceReport_10_number_of_infections {
            get {
                return ResourceManager.GetString("EmailVirusInfectionSourceReport_10_number_of_infections", resourceCulture);
            }
        }
        
        internal static string EmailVirusInfectionSourceReport_10_product {
            get {
                return ResourceManager.GetString("EmailVirusInfectionSourceReport_10_product", resourceCulture);
            }
        }
        
        internal static string EmailVirusInfectionSourceReport_10_TimeFormat {
            get {
                return ResourceManager.GetString("EmailVirusInfectionSourceReport_10_TimeFormat", resourceCulture);
            }
        }
        
        internal static string fileserver_comparative_spyware_line_date_range {
            get {
                return ResourceManager.GetString("fileserver_comparative_spyware_line_date_range", resourceCulture);
            }
        }
        
        internal static string fileserver_comparative_spyware_line_DateFormat {
            get {
                return ResourceManager.GetString("fileserver_comparative_spyware_line_DateFormat", resourceCulture);
            }
        }
        
        internal static string fileserver_comparative_spyware_line_No_Data {
            get {
                return ResourceManager.GetString("fileserver_comparative_spyware_line_No_Data", resourceCulture);
            }
        }
        
        internal static string fileserver_comparative_spyware_line_RepByDay {
            get {
                return ResourceManager.GetString("fileserver_comparative_spyware_line_RepByDay", resourceCulture);
            }
        }
        
        internal static string fileserver_comparative_spyware_line_RepByMonth {
            get {
                return ResourceManager.GetString("fileserver_comparative_spyware_line_RepByMonth", resourceCulture);
            }
        }
        
        internal static string fileserver_comparative_spyware_line_RepByWeek {
            get {
                return ResourceManager.GetString("fileserver_comparative_spyware_line_RepByWeek", resourceCulture);
            }
        }
        
        internal static string fileserver_comparative_spyware_line_title {
            get {
                return ResourceManager.GetString("fileserver_comparative_spyware_line_title", resourceCulture);
            }
        }
        
        internal static string fileserver_comparative_spyware_line_top {
            get {
                return ResourceManager.GetString("fileserver_comparative_spyware_line_top", resourceCulture);
            }
        }
        
        internal static string fileserver_comparative_spyware_line_x {
            get {
                return ResourceManager.GetString("fileserver_comparative_spyware_line_x", resourceCulture);
            }
        }
        
        internal static string fileserver_comparative_spyware_line_y {
            get {
                return ResourceManager.GetString("fileserver_comparative_spyware_line_y", resourceCulture);
            }
        }
        
        internal static string fileserver_comparative_virus_line_date_range {
            get {
                return ResourceManager.GetString("fileserver_comparative_virus_line_date_range", resourceCulture);
            }
        }
        
        internal static string fileserver_comparative_virus_line_DateFormat {
            get {
                return ResourceManager.GetString("fileserver_comparative_virus_line_DateFormat", resourceCulture);
            }
        }
        
        internal static string fileserver_comparative_virus_line_No_Data {
            get {
                return ResourceManager.GetString("fileserver_comparative_virus_line_No_Data", resourceCulture);
            }
        }
        
        internal static string fileserver_comparative_virus_line_RepByDay {
            get {
                return ResourceManager.GetString("fileserver_comparative_virus_line_RepByDay", resourceCulture);
            }
        }
        
        internal static string fileserver_comparative_virus_line_RepByMonth {
            get {
                return ResourceManager.GetString("fileserver_comparative_virus_line_RepByMonth", resourceCulture);
            }
        }
        
        internal static string fileserver_comparative_virus_line_RepByWeek {
            get {
                return ResourceManager.GetString("fileserver_comparative_virus_line_RepByWeek", resourceCulture);
            }
        }
        
        internal static string fileserver_comparative_virus_line_title {
            get {
                return ResourceManager.GetString("fileserver_comparative_virus_line_title", resourceCulture);
            }
        }
        
        internal static string fileserver_comparative_virus_line_top {
            get {
                return ResourceManager.GetString("fileserver_comparative_virus_line_top", resourceCulture);
            }
        }
        
        internal static string fileserver_comparative_virus_line_x {
            get {
                return ResourceManager.GetString("fileserver_comparative_virus_line_x", resourceCulture);
            }
        }
        
        internal static string fileserver_comparative_virus_line_y {
            get {
                return ResourceManager.GetString("fileserver_comparative_virus_line_y", resourceCulture);
            }
        }
        
        internal static string fileserver_deploy_fail_detailed_DateTimeFormat {
            get {
                return ResourceManager.GetString("fileserver_deploy_fail_detailed_DateTimeFormat", resourceCulture);
            }
        }
        
        internal static string fileserver_deploy_fail_detailed_Desc {
            get {
                return ResourceManager.GetString("fileserver_deploy_fail_detailed_Desc", resourceCulture);
            }
        }
        
        internal static string fileserver_deploy_fail_detailed_DiffTimeFormat {
            get {
                return ResourceManager.GetString("fileserver_deploy_fail_detailed_DiffTimeFormat", resourceCulture);
            }
        }
        
        internal static string fileserver_deploy_fail_detailed_EngDe {
            get {
                return ResourceManager.GetString("fileserver_deploy_fail_detailed_EngDe", resourceCulture);
            }
        }
        
        internal static string fileserver_deploy_fail_detailed_FT {
            get {
                return ResourceManager.GetString("fileserver_deploy_fail_detailed_FT", resourceCulture);
            }
        }
        
        internal static string fileserver_deploy_fail_detailed_IProg {
            get {
                return ResourceManager.GetString("fileserver_deploy_fail_detailed_IProg", resourceCulture);
            }
        }
        
        internal static string fileserver_deploy_fail_detailed_LUT {
            get {
                return ResourceManager.GetString("fileserver_deploy_fail_detailed_LUT", resourceCulture);
            }
        }
        
        internal static string fileserver_deploy_fail_detailed_NA {
            get {
                return ResourceManager.GetString("fileserver_deploy_fail_detailed_NA", resourceCulture);
            }
        }
        
        internal static string fileserver_deploy_fail_detailed_ND {
            get {
                return ResourceManager.GetString("fileserver_deploy_fail_detailed_ND", resourceCulture);
            }
        }
        
        internal static string fileserver_deploy_fail_detailed_PatDe {
            get {
                return ResourceManager.GetString("fileserver_deploy_fail_detailed_PatDe", resourceCulture);
            }
        }
        
        internal static string fileserver_deploy_fail_detailed_SN {
            get {
                return ResourceManager.GetString("fileserver_deploy_fail_detailed_SN", resourceCulture);
            }
        }
        
        internal static string fileserver_deploy_fail_detailed_Suc {
            get {
                return ResourceManager.GetString("fileserver_deploy_fail_detailed_Suc", resourceCulture);
            }
        }
        
        internal static string fileserver_deploy_fail_detailed_TA {
            get {
                return ResourceManager.GetString("fileserver_deploy_fail_detailed_TA", resourceCulture);
            }
        }
        
        internal static string fileserver_deploy_fail_detailed_Title {
            get {
                return ResourceManager.GetString("fileserver_deploy_fail_detailed_Title", resourceCulture);
            }
        }
        
        internal static string fileserver_deploy_fail_detailed_TOut {
            get {
                return ResourceManager.GetString("fileserver_deploy_fail_detailed_TOut", resourceCulture);
            }
        }
        
        internal static string fileserver_deploy_fail_detailed_TTR {
            get {
                return ResourceManager.GetString("fileserver_deploy_fail_detailed_TTR", resourceCulture);
            }
        }
        
        internal static string fileserver_deploy_fail_detailed_UnkCom {
            get {
                return ResourceManager.GetString("fileserver_deploy_fail_detailed_UnkCom", resourceCulture);
            }
        }
        
        internal static string fileserver_deploy_fail_detailed_UnkSt {
            get {
                return ResourceManager.GetString("fileserver_deploy_fail_detailed_UnkSt", resourceCulture);
            }
        }
        
        internal static string fileserver_deploy_fail_detailed_UnSuc {
            get {
                return ResourceManager.GetString("fileserver_deploy_fail_detailed_UnSuc", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_DateFormat {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_DateFormat", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_Deployment_rate_summary_title {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_Deployment_rate_summary_title", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_EngDe {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_EngDe", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_Engine_deploy_title {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_Engine_deploy_title", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_legend_In_Progress {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_legend_In_Progress", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_legend_Successful {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_legend_Successful", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_legend_Unsuccessful {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_legend_Unsuccessful", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_ND {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_ND", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_PatDe {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_PatDe", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_Pattern_deploy_title {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_Pattern_deploy_title", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_Suc {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_Suc", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_summary {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_summary", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_Text_Date_Range {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_Text_Date_Range", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_Text_Engine_Deploy {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_Text_Engine_Deploy", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_Text_In_Progress {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_Text_In_Progress", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_Text_Pattern_Deploy {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_Text_Pattern_Deploy", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_Text_Successful {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_Text_Successful", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_Text_Successful_Average_Time {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_Text_Successful_Average_Time", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_Text_Successful_Rate {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_Text_Successful_Rate", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_Text_total_In_Progress {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_Text_total_In_Progress", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_Text_total_Successful {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_Text_total_Successful", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_Text_total_Unsuccessful {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_Text_total_Unsuccessful", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_Text_Unknown_Command {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_Text_Unknown_Command", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_Text_Unsuccessful {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_Text_Unsuccessful", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_Title {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_Title", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_total {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_total", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_UnkCom {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_UnkCom", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_UnkSt {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_UnkSt", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_basic_UnSuc {
            get {
                return ResourceManager.GetString("fileserver_deployment_basic_UnSuc", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_detailed_DateTimeFormat {
            get {
                return ResourceManager.GetString("fileserver_deployment_detailed_DateTimeFormat", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_detailed_Desc {
            get {
                return ResourceManager.GetString("fileserver_deployment_detailed_Desc", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_detailed_DiffTimeFormat {
            get {
                return ResourceManager.GetString("fileserver_deployment_detailed_DiffTimeFormat", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_detailed_EngDe {
            get {
                return ResourceManager.GetString("fileserver_deployment_detailed_EngDe", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_detailed_FT {
            get {
                return ResourceManager.GetString("fileserver_deployment_detailed_FT", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_detailed_IProg {
            get {
                return ResourceManager.GetString("fileserver_deployment_detailed_IProg", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_detailed_LUT {
            get {
                return ResourceManager.GetString("fileserver_deployment_detailed_LUT", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_detailed_NA {
            get {
                return ResourceManager.GetString("fileserver_deployment_detailed_NA", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_detailed_ND {
            get {
                return ResourceManager.GetString("fileserver_deployment_detailed_ND", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_detailed_PatDe {
            get {
                return ResourceManager.GetString("fileserver_deployment_detailed_PatDe", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_detailed_SN {
            get {
                return ResourceManager.GetString("fileserver_deployment_detailed_SN", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_detailed_Suc {
            get {
                return ResourceManager.GetString("fileserver_deployment_detailed_Suc", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_detailed_TA {
            get {
                return ResourceManager.GetString("fileserver_deployment_detailed_TA", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_detailed_Title {
            get {
                return ResourceManager.GetString("fileserver_deployment_detailed_Title", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_detailed_TOut {
            get {
                return ResourceManager.GetString("fileserver_deployment_detailed_TOut", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_detailed_TTR {
            get {
                return ResourceManager.GetString("fileserver_deployment_detailed_TTR", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_detailed_UnkCom {
            get {
                return ResourceManager.GetString("fileserver_deployment_detailed_UnkCom", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_detailed_UnkSt {
            get {
                return ResourceManager.GetString("fileserver_deployment_detailed_UnkSt", resourceCulture);
            }
        }
        
        internal static string fileserver_deployment_detailed_UnSuc {
            get {
                return ResourceManager.GetString("fileserver_deployment_detailed_UnSuc", resourceCulture);
            }
        }
        
        internal static string fileserver_spyware_pie_detail_date_range {
            get {
                return ResourceManager.GetString("fileserver_spyware_pie_detail_date_range", resourceCulture);
            }
        }
        
        internal static string fileserver_spyware_pie_detail_DateFormat {
            get {
                return ResourceManager.GetString("fileserver_spyware_pie_detail_DateFormat", resourceCulture);
            }
        }
        
        internal static string fileserver_spyware_pie_detail_H1 {
            get {
                return ResourceManager.GetString("fileserver_spyware_pie_detail_H1", resourceCulture);
            }
        }
        
        internal static string fileserver_spyware_pie_detail_H2 {
            get {
                return ResourceManager.GetString("fileserver_spyware_pie_detail_H2", resourceCulture);
            }
        }
        
        internal static string fileserver_spyware_pie_detail_H3 {
            get {
                return ResourceManager.GetString("fileserver_spyware_pie_detail_H3", resourceCulture);
            }
        }
        
        internal static string fileserver_spyware_pie_detail_H4 {
            get {
                return ResourceManager.GetString("fileserver_spyware_pie_detail_H4", resourceCulture);
            }
        }
        
        internal static string fileserver_spyware_pie_detail_Header {
            get {
                return ResourceManager.GetString("fileserver_spyware_pie_detail_Header", resourceCulture);
            }
        }
        
        internal static string fileserver_spyware_pie_detail_No_Data {
            get {
                return ResourceManager.GetString("fileserver_spyware_pie_detail_No_Data", resourceCulture);
            }
        }
        
        internal static string fileserver_spyware_pie_detail_T2 {
            get {
                return ResourceManager.GetString("fileserver_spyware_pie_detail_T2", resourceCulture);
            }
        }
        
        internal static string fileserver_spyware_pie_detail_T3 {
            get {
                return ResourceManager.GetString("fileserver_spyware_pie_detail_T3", resourceCulture);
            }
        }
        
        internal static string fileserver_spyware_pie_detail_T4 {
            get {
                return ResourceManager.GetString("fileserver_spyware_pie_detail_T4", resourceCulture);
            }
        }
        
        internal static string fileserver_spyware_pie_detail_T5 {
            get {
                return ResourceManager.GetString("fileserver_spyware_pie_detail_T5", resourceCulture);
            }
        }
        
        internal static string fileserver_spyware_pie_detail_title {
            get {
                return ResourceManager.GetString("fileserver_spyware_pie_detail_title", resourceCulture);
            }
        }
        
        internal static string fileserver_spyware_pie_detail_Top {
            get {
                return ResourceManager.GetString("fileserver_spyware_pie_detail_Top", resourceCulture);
            }
        }
        
        internal static string fileserver_spyware_pie_detail_total {
            get {
                return ResourceManager.GetString("fileserver_spyware_pie_detail_total", resourceCulture);
            }
        }
        
        internal static string fileserver_top_n_spyware_bar_detail_date_range {
            get {
                return ResourceManager.GetString("fileserver_top_n_spyware_bar_detail_date_range", resourceCulture);
            }
        }
        
        internal static string fileserver_top_n_spyware_bar_detail_DateFormat {
            get {
                return ResourceManager.GetString("fileserver_top_n_spyware_bar_detail_DateFormat", resourceCulture);
            }
        }
        
        internal static string fileserver_top_n_spyware_bar_detail_H1 {
            get {
                return ResourceManager.GetString("fileserver_top_n_spyware_bar_detail_H1", resourceCulture);
            }
        }
        
        internal static string fileserver_top_n_spyware_bar_detail_H2 {
            get {
                return ResourceManager.GetString("fileserver_top_n_spyware_bar_detail_H2", resourceCulture);
            }
        }
        
        internal static string fileserver_top_n_spyware_bar_detail_No_Data {
            get {
                return ResourceManager.GetString("fileserver_top_n_spyware_bar_detail_No_Data", resourceCulture);
            }
        }
        
        internal static string fileserver_top_n_spyware_bar_detail_title {
            get {
                return ResourceManager.GetString("fileserver_top_n_spyware_bar_detail_title", resourceCulture);
            }
        }
        
        internal static string fileserver_top_n_spyware_bar_detail_TopN {
            get {
                return ResourceManager.GetString("fileserver_top_n_spyware_bar_detail_TopN", resourceCulture);
            }
        }
        
        internal static string fileserver_top_n_spyware_bar_detail_x {
            get {
                return ResourceManager.GetString("fileserver_top_n_spyware_bar_detail_x", resourceCulture);
            }
        }
        
        internal static string fileserver_top_n_spyware_bar_detail_y {
            get {
                return ResourceManager.GetString("fileserver_top_n_spyware_bar_detail_y", resourceCulture);
            }
        }
        
        internal static string fileserver_top_n_virus_bar_detail_chart_x_axis_title {
            get {
                return ResourceManager.GetString("fileserver_top_n_virus_bar_detail_chart_x_axis_title", resourceCulture);
            }
        }
        
        internal static string fileserver_top_n_virus_bar_detail_chart_y_axis_title {
            get {
                return ResourceManager.GetString("fileserver_top_n_virus_bar_detail_chart_y_axis_title", resourceCulture);
            }
        }
        
        internal static string fileserver_top_n_virus_bar_detail_date_format {
            get {
                return ResourceManager.GetString("fileserver_top_n_virus_bar_detail_date_format", resourceCulture);
            }
        }
        
        internal static string fileserver_top_n_virus_bar_detail_date_range {
            get {
                return ResourceManager.GetString("fileserver_top_n_virus_bar_detail_date_range", resourceCulture);
            }
        }
        
        internal static string fileserver_top_n_virus_bar_detail_header {
            get {
                return ResourceManager.GetString("fileserver_top_n_virus_bar_detail_header", resourceCulture);
            }
        }
        
        internal static string fileserver_top_n_virus_bar_detail_ND {
            get {
                return ResourceManager.GetString("fileserver_top_n_virus_bar_detail_ND", resourceCulture);
            }
        }
        
        internal static string fileserver_top_n_virus_bar_detail_table_column_detected_by {
            get {
                return ResourceManager.GetString("fileserver_top_n_virus_bar_detail_table_column_detected_by", resourceCulture);
            }
        }
        
        internal static string fileserver_top_n_virus_bar_detail_table_column_number_of_infections {
            get {
                return ResourceManager.GetString("fileserver_top_n_virus_bar_detail_table_column_number_of_infections", resourceCulture);
            }
        }
        
        internal static string fileserver_top_n_virus_bar_detail_table_column_virus_name {
            get {
                return ResourceManager.GetString("fileserver_top_n_virus_bar_detail_table_column_virus_name", resourceCulture);
            }
        }
        
        internal static string fileserver_top_n_virus_bar_detail_Title {
            get {
                return ResourceManager.GetString("fileserver_top_n_virus_bar_detail_Title", resourceCulture);
            }
        }
        
        internal static string fileserver_virus_pie_detail_chart_summary_total_action_failed {
            get {
                return ResourceManager.GetString("fileserver_virus_pie_detail_chart_summary_total_action_failed", resourceCulture);
            }
        }
        
        internal static string fileserver_virus_pie_detail_chart_summary_total_action_failed_percent {
            get {
                return ResourceManager.GetString("fileserver_virus_pie_detail_chart_summary_total_action_failed_percent", resourceCulture);
            }
        }
        
        internal static string fileserver_virus_pie_detail_chart_summary_total_action_successful {
            get {
                return ResourceManager.GetString("fileserver_virus_pie_detail_chart_summary_total_action_successful", resourceCulture);
            }
        }
        
        internal static string fileserver_virus_pie_detail_chart_summary_total_action_successful_percent {
            get {
                return ResourceManager.GetString("fileserver_virus_pie_detail_chart_summary_total_action_successful_percent", resourceCulture);
            }
        }
        
        internal static string fileserver_virus_pie_detail_chart_summary_total_virus_infections {
            get {
                return ResourceManager.GetString("fileserver_virus_pie_detail_chart_summary_total_virus_infections", resourceCulture);
            }
        }
        
        internal static string fileserver_virus_pie_detail_date_format {
            get {
                return ResourceManager.GetString("fileserver_virus_pie_detail_date_format", resourceCulture);
            }
        }
        
        internal static string fileserver_virus_pie_detail_date_range {
            get {
                return ResourceManager.GetString("fileserver_virus_pie_detail_date_range", resourceCulture);
            }
        }
        
        internal static string fileserver_virus_pie_detail_header {
            get {
                return ResourceManager.GetString("fileserver_virus_pie_detail_header", resourceCulture);
            }
        }
        
        internal static string fileserver_virus_pie_detail_ND {
            get {
                return ResourceManager.GetString("fileserver_virus_pie_detail_ND", resourceCulture);
            }
        }
        
        internal static string fileserver_virus_pie_detail_table_column_detected_by {
            get {
                return ResourceManager.GetString("fileserver_virus_pie_detail_table_column_detected_by", resourceCulture);
            }
        }
        
        internal static string fileserver_virus_pie_detail_table_column_number_of_action_failed {
            get {
                return ResourceManager.GetString("fileserver_virus_pie_detail_table_column_number_of_action_failed", resourceCulture);
            }
        }
        
        internal static string fileserver_virus_pie_detail_table_column_number_of_action_successful {
            get {
                return ResourceManager.GetString("fileserver_virus_pie_detail_table_column_number_of_action_successful", resourceCulture);
            }
        }
        
        internal static string fileserver_virus_pie_detail_table_column_number_of_infections {
            get {
                return ResourceManager.GetString("fileserver_virus_pie_detail_table_column_number_of_infections", resourceCulture);
            }
        }
        
        internal static string fileserver_virus_pie_detail_table_total {
            get {
                return ResourceManager.GetString("fileserver_virus_pie_detail_table_total", resourceCulture);
            }
        }
    }
}
