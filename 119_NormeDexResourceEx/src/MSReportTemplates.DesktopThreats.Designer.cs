namespace NormeDex.ResourceEx {
    /// <summary>
    ///   用於查詢當地語系化資源等的強類型資源類別。
    /// </summary>
    // 這個類別是自動利用 StronglyTypedResourceBuilder
    // 類別透過如 ResGen 或 Visual Studio 的工具來產生。
    // 若要加入或移除成員，請編輯您的 .ResX 檔，然後
    // 重新執行 ResGen (利用 /str 選項)，或重建您的 VS 專案。
    internal partial class MSReportTemplates {

        internal static string desktop_osce_deployment_detailed_FT {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_detailed_FT", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_detailed_IProg {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_detailed_IProg", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_detailed_LUT {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_detailed_LUT", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_detailed_NA {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_detailed_NA", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_detailed_ND {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_detailed_ND", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_detailed_PatDe {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_detailed_PatDe", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_detailed_SN {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_detailed_SN", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_detailed_Suc {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_detailed_Suc", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_detailed_TA {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_detailed_TA", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_detailed_Title {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_detailed_Title", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_detailed_TOut {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_detailed_TOut", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_detailed_TTR {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_detailed_TTR", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_detailed_UnkCom {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_detailed_UnkCom", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_detailed_UnkSt {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_detailed_UnkSt", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_detailed_UnSuc {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_detailed_UnSuc", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_fail_detailed_DateTimeFormat {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_fail_detailed_DateTimeFormat", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_fail_detailed_Desc {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_fail_detailed_Desc", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_fail_detailed_DiffTimeFormat {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_fail_detailed_DiffTimeFormat", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_fail_detailed_EngDe {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_fail_detailed_EngDe", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_fail_detailed_FT {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_fail_detailed_FT", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_fail_detailed_IProg {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_fail_detailed_IProg", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_fail_detailed_LUT {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_fail_detailed_LUT", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_fail_detailed_NA {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_fail_detailed_NA", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_fail_detailed_ND {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_fail_detailed_ND", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_fail_detailed_PatDe {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_fail_detailed_PatDe", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_fail_detailed_SN {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_fail_detailed_SN", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_fail_detailed_Suc {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_fail_detailed_Suc", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_fail_detailed_TA {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_fail_detailed_TA", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_fail_detailed_Title {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_fail_detailed_Title", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_fail_detailed_TOut {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_fail_detailed_TOut", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_fail_detailed_TTR {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_fail_detailed_TTR", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_fail_detailed_UnkCom {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_fail_detailed_UnkCom", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_fail_detailed_UnkSt {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_fail_detailed_UnkSt", resourceCulture);
            }
        }
        
        internal static string desktop_osce_deployment_fail_detailed_UnSuc {
            get {
                return ResourceManager.GetString("desktop_osce_deployment_fail_detailed_UnSuc", resourceCulture);
            }
        }
        
        internal static string desktop_PR_chart_header {
            get {
                return ResourceManager.GetString("desktop_PR_chart_header", resourceCulture);
            }
        }
        
        internal static string desktop_PR_chart_y_axis {
            get {
                return ResourceManager.GetString("desktop_PR_chart_y_axis", resourceCulture);
            }
        }
        
        internal static string desktop_PR_date_format {
            get {
                return ResourceManager.GetString("desktop_PR_date_format", resourceCulture);
            }
        }
        
        internal static string desktop_PR_date_range {
            get {
                return ResourceManager.GetString("desktop_PR_date_range", resourceCulture);
            }
        }
        
        internal static string desktop_PR_expired {
            get {
                return ResourceManager.GetString("desktop_PR_expired", resourceCulture);
            }
        }
        
        internal static string desktop_PR_expired_servers {
            get {
                return ResourceManager.GetString("desktop_PR_expired_servers", resourceCulture);
            }
        }
        
        internal static string desktop_PR_header {
            get {
                return ResourceManager.GetString("desktop_PR_header", resourceCulture);
            }
        }
        
        internal static string desktop_PR_ND {
            get {
                return ResourceManager.GetString("desktop_PR_ND", resourceCulture);
            }
        }
        
        internal static string desktop_PR_non_expired_servers {
            get {
                return ResourceManager.GetString("desktop_PR_non_expired_servers", resourceCulture);
            }
        }
        
        internal static string desktop_PR_not_expired {
            get {
                return ResourceManager.GetString("desktop_PR_not_expired", resourceCulture);
            }
        }
        
        internal static string desktop_PR_OSCE {
            get {
                return ResourceManager.GetString("desktop_PR_OSCE", resourceCulture);
            }
        }
        
        internal static string desktop_PR_OSCESBS {
            get {
                return ResourceManager.GetString("desktop_PR_OSCESBS", resourceCulture);
            }
        }
        
        internal static string desktop_PR_table_column_ac_code {
            get {
                return ResourceManager.GetString("desktop_PR_table_column_ac_code", resourceCulture);
            }
        }
        
        internal static string desktop_PR_table_column_expired_date {
            get {
                return ResourceManager.GetString("desktop_PR_table_column_expired_date", resourceCulture);
            }
        }
        
        internal static string desktop_PR_table_column_server_name {
            get {
                return ResourceManager.GetString("desktop_PR_table_column_server_name", resourceCulture);
            }
        }
        
        internal static string desktop_PR_Title {
            get {
                return ResourceManager.GetString("desktop_PR_Title", resourceCulture);
            }
        }
        
        internal static string desktop_PR_total {
            get {
                return ResourceManager.GetString("desktop_PR_total", resourceCulture);
            }
        }
        
        internal static string desktop_PR_unknown {
            get {
                return ResourceManager.GetString("desktop_PR_unknown", resourceCulture);
            }
        }
        
        internal static string desktop_spyware_pie_detail_date_range {
            get {
                return ResourceManager.GetString("desktop_spyware_pie_detail_date_range", resourceCulture);
            }
        }
        
        internal static string desktop_spyware_pie_detail_DateFormat {
            get {
                return ResourceManager.GetString("desktop_spyware_pie_detail_DateFormat", resourceCulture);
            }
        }
        
        internal static string desktop_spyware_pie_detail_H1 {
            get {
                return ResourceManager.GetString("desktop_spyware_pie_detail_H1", resourceCulture);
            }
        }
        
        internal static string desktop_spyware_pie_detail_H2 {
            get {
                return ResourceManager.GetString("desktop_spyware_pie_detail_H2", resourceCulture);
            }
        }
        
        internal static string desktop_spyware_pie_detail_H3 {
            get {
                return ResourceManager.GetString("desktop_spyware_pie_detail_H3", resourceCulture);
            }
        }
        
        internal static string desktop_spyware_pie_detail_H4 {
            get {
                return ResourceManager.GetString("desktop_spyware_pie_detail_H4", resourceCulture);
            }
        }
        
        internal static string desktop_spyware_pie_detail_Header {
            get {
                return ResourceManager.GetString("desktop_spyware_pie_detail_Header", resourceCulture);
            }
        }
        
        internal static string desktop_spyware_pie_detail_No_Data {
            get {
                return ResourceManager.GetString("desktop_spyware_pie_detail_No_Data", resourceCulture);
            }
        }
        
        internal static string desktop_spyware_pie_detail_T2 {
            get {
                return ResourceManager.GetString("desktop_spyware_pie_detail_T2", resourceCulture);
            }
        }
        
        internal static string desktop_spyware_pie_detail_T3 {
            get {
                return ResourceManager.GetString("desktop_spyware_pie_detail_T3", resourceCulture);
            }
        }
        
        internal static string desktop_spyware_pie_detail_T4 {
            get {
                return ResourceManager.GetString("desktop_spyware_pie_detail_T4", resourceCulture);
            }
        }
        
        internal static string desktop_spyware_pie_detail_T5 {
            get {
                return ResourceManager.GetString("desktop_spyware_pie_detail_T5", resourceCulture);
            }
        }
        
        internal static string desktop_spyware_pie_detail_title {
            get {
                return ResourceManager.GetString("desktop_spyware_pie_detail_title", resourceCulture);
            }
        }
        
        internal static string desktop_spyware_pie_detail_Top {
            get {
                return ResourceManager.GetString("desktop_spyware_pie_detail_Top", resourceCulture);
            }
        }
        
        internal static string desktop_spyware_pie_detail_total {
            get {
                return ResourceManager.GetString("desktop_spyware_pie_detail_total", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_dcs_bar_detail_ci {
            get {
                return ResourceManager.GetString("desktop_top_n_dcs_bar_detail_ci", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_dcs_bar_detail_date_format {
            get {
                return ResourceManager.GetString("desktop_top_n_dcs_bar_detail_date_format", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_dcs_bar_detail_date_range {
            get {
                return ResourceManager.GetString("desktop_top_n_dcs_bar_detail_date_range", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_dcs_bar_detail_infection {
            get {
                return ResourceManager.GetString("desktop_top_n_dcs_bar_detail_infection", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_dcs_bar_detail_nodata {
            get {
                return ResourceManager.GetString("desktop_top_n_dcs_bar_detail_nodata", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_dcs_bar_detail_noi {
            get {
                return ResourceManager.GetString("desktop_top_n_dcs_bar_detail_noi", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_dcs_bar_detail_title {
            get {
                return ResourceManager.GetString("desktop_top_n_dcs_bar_detail_title", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_dcs_bar_detail_topN {
            get {
                return ResourceManager.GetString("desktop_top_n_dcs_bar_detail_topN", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_spyware_bar_detail_date_range {
            get {
                return ResourceManager.GetString("desktop_top_n_spyware_bar_detail_date_range", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_spyware_bar_detail_DateFormat {
            get {
                return ResourceManager.GetString("desktop_top_n_spyware_bar_detail_DateFormat", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_spyware_bar_detail_H1 {
            get {
                return ResourceManager.GetString("desktop_top_n_spyware_bar_detail_H1", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_spyware_bar_detail_H2 {
            get {
                return ResourceManager.GetString("desktop_top_n_spyware_bar_detail_H2", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_spyware_bar_detail_No_Data {
            get {
                return ResourceManager.GetString("desktop_top_n_spyware_bar_detail_No_Data", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_spyware_bar_detail_title {
            get {
                return ResourceManager.GetString("desktop_top_n_spyware_bar_detail_title", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_spyware_bar_detail_TopN {
            get {
                return ResourceManager.GetString("desktop_top_n_spyware_bar_detail_TopN", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_spyware_bar_detail_x {
            get {
                return ResourceManager.GetString("desktop_top_n_spyware_bar_detail_x", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_spyware_bar_detail_y {
            get {
                return ResourceManager.GetString("desktop_top_n_spyware_bar_detail_y", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_peltato_mcd_bar_detail_date_range {
            get {
                return ResourceManager.GetString("desktop_top_n_peltato_mcd_bar_detail_date_range", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_peltato_mcd_bar_detail_DateFormat {
            get {
                return ResourceManager.GetString("desktop_top_n_peltato_mcd_bar_detail_DateFormat", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_peltato_mcd_bar_detail_H1 {
            get {
                return ResourceManager.GetString("desktop_top_n_peltato_mcd_bar_detail_H1", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_peltato_mcd_bar_detail_H2 {
            get {
                return ResourceManager.GetString("desktop_top_n_peltato_mcd_bar_detail_H2", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_peltato_mcd_bar_detail_H3 {
            get {
                return ResourceManager.GetString("desktop_top_n_peltato_mcd_bar_detail_H3", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_peltato_mcd_bar_detail_No_Data {
            get {
                return ResourceManager.GetString("desktop_top_n_peltato_mcd_bar_detail_No_Data", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_peltato_mcd_bar_detail_Title {
            get {
                return ResourceManager.GetString("desktop_top_n_peltato_mcd_bar_detail_Title", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_peltato_mcd_bar_detail_Top {
            get {
                return ResourceManager.GetString("desktop_top_n_peltato_mcd_bar_detail_Top", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_peltato_mcd_bar_detail_x {
            get {
                return ResourceManager.GetString("desktop_top_n_peltato_mcd_bar_detail_x", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_peltato_mcd_bar_detail_y {
            get {
                return ResourceManager.GetString("desktop_top_n_peltato_mcd_bar_detail_y", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_virus_bar_detail_chart_x_axis_title {
            get {
                return ResourceManager.GetString("desktop_top_n_virus_bar_detail_chart_x_axis_title", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_virus_bar_detail_chart_y_axis_title {
            get {
                return ResourceManager.GetString("desktop_top_n_virus_bar_detail_chart_y_axis_title", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_virus_bar_detail_date_format {
            get {
                return ResourceManager.GetString("desktop_top_n_virus_bar_detail_date_format", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_virus_bar_detail_date_range {
            get {
                return ResourceManager.GetString("desktop_top_n_virus_bar_detail_date_range", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_virus_bar_detail_header {
            get {
                return ResourceManager.GetString("desktop_top_n_virus_bar_detail_header", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_virus_bar_detail_ND {
            get {
                return ResourceManager.GetString("desktop_top_n_virus_bar_detail_ND", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_virus_bar_detail_table_column_detected_by {
            get {
                return ResourceManager.GetString("desktop_top_n_virus_bar_detail_table_column_detected_by", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_virus_bar_detail_table_column_number_of_infections {
            get {
                return ResourceManager.GetString("desktop_top_n_virus_bar_detail_table_column_number_of_infections", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_virus_bar_detail_table_column_virus_name {
            get {
                return ResourceManager.GetString("desktop_top_n_virus_bar_detail_table_column_virus_name", resourceCulture);
            }
        }
        
        internal static string desktop_top_n_virus_bar_detail_Title {
            get {
                return ResourceManager.GetString("desktop_top_n_virus_bar_detail_Title", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_icc_line_date_range {
            get {
                return ResourceManager.GetString("desktop_peltato_icc_line_date_range", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_icc_line_DateFormat {
            get {
                return ResourceManager.GetString("desktop_peltato_icc_line_DateFormat", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_icc_line_legend_channel_AutoRunFile {
            get {
                return ResourceManager.GetString("desktop_peltato_icc_line_legend_channel_AutoRunFile", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_icc_line_legend_channel_Email {
            get {
                return ResourceManager.GetString("desktop_peltato_icc_line_legend_channel_Email", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_icc_line_legend_channel_Localfile {
            get {
                return ResourceManager.GetString("desktop_peltato_icc_line_legend_channel_Localfile", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_icc_line_legend_channel_LocalFileOrNetworkDrive {
            get {
                return ResourceManager.GetString("desktop_peltato_icc_line_legend_channel_LocalFileOrNetworkDrive", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_icc_line_legend_channel_NetworkDrive {
            get {
                return ResourceManager.GetString("desktop_peltato_icc_line_legend_channel_NetworkDrive", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_icc_line_legend_channel_Undefined {
            get {
                return ResourceManager.GetString("desktop_peltato_icc_line_legend_channel_Undefined", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_icc_line_legend_channel_Unknown {
            get {
                return ResourceManager.GetString("desktop_peltato_icc_line_legend_channel_Unknown", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_icc_line_legend_channel_Web {
            get {
                return ResourceManager.GetString("desktop_peltato_icc_line_legend_channel_Web", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_icc_line_No_Data {
            get {
                return ResourceManager.GetString("desktop_peltato_icc_line_No_Data", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_icc_line_RepByDay {
            get {
                return ResourceManager.GetString("desktop_peltato_icc_line_RepByDay", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_icc_line_RepByMonth {
            get {
                return ResourceManager.GetString("desktop_peltato_icc_line_RepByMonth", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_icc_line_RepByWeek {
            get {
                return ResourceManager.GetString("desktop_peltato_icc_line_RepByWeek", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_icc_line_title {
            get {
                return ResourceManager.GetString("desktop_peltato_icc_line_title", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_icc_line_top {
            get {
                return ResourceManager.GetString("desktop_peltato_icc_line_top", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_icc_line_x {
            get {
                return ResourceManager.GetString("desktop_peltato_icc_line_x", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_icc_line_y {
            get {
                return ResourceManager.GetString("desktop_peltato_icc_line_y", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmc_line_date_range {
            get {
                return ResourceManager.GetString("desktop_peltato_pmc_line_date_range", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmc_line_DateFormat {
            get {
                return ResourceManager.GetString("desktop_peltato_pmc_line_DateFormat", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmc_line_No_Data {
            get {
                return ResourceManager.GetString("desktop_peltato_pmc_line_No_Data", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmc_line_RepByDay {
            get {
                return ResourceManager.GetString("desktop_peltato_pmc_line_RepByDay", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmc_line_RepByMonth {
            get {
                return ResourceManager.GetString("desktop_peltato_pmc_line_RepByMonth", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmc_line_RepByWeek {
            get {
                return ResourceManager.GetString("desktop_peltato_pmc_line_RepByWeek", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmc_line_title {
            get {
                return ResourceManager.GetString("desktop_peltato_pmc_line_title", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmc_line_top {
            get {
                return ResourceManager.GetString("desktop_peltato_pmc_line_top", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmc_line_x {
            get {
                return ResourceManager.GetString("desktop_peltato_pmc_line_x", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmc_line_y {
            get {
                return ResourceManager.GetString("desktop_peltato_pmc_line_y", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmd_pie_detail_date_range {
            get {
                return ResourceManager.GetString("desktop_peltato_pmd_pie_detail_date_range", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmd_pie_detail_DateFormat {
            get {
                return ResourceManager.GetString("desktop_peltato_pmd_pie_detail_DateFormat", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmd_pie_detail_H1 {
            get {
                return ResourceManager.GetString("desktop_peltato_pmd_pie_detail_H1", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmd_pie_detail_H2 {
            get {
                return ResourceManager.GetString("desktop_peltato_pmd_pie_detail_H2", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmd_pie_detail_H3 {
            get {
                return ResourceManager.GetString("desktop_peltato_pmd_pie_detail_H3", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmd_pie_detail_H4 {
            get {
                return ResourceManager.GetString("desktop_peltato_pmd_pie_detail_H4", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmd_pie_detail_Header {
            get {
                return ResourceManager.GetString("desktop_peltato_pmd_pie_detail_Header", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmd_pie_detail_No_Data {
            get {
                return ResourceManager.GetString("desktop_peltato_pmd_pie_detail_No_Data", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmd_pie_detail_T2 {
            get {
                return ResourceManager.GetString("desktop_peltato_pmd_pie_detail_T2", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmd_pie_detail_T3 {
            get {
                return ResourceManager.GetString("desktop_peltato_pmd_pie_detail_T3", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmd_pie_detail_T4 {
            get {
                return ResourceManager.GetString("desktop_peltato_pmd_pie_detail_T4", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmd_pie_detail_T5 {
            get {
                return ResourceManager.GetString("desktop_peltato_pmd_pie_detail_T5", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmd_pie_detail_title {
            get {
                return ResourceManager.GetString("desktop_peltato_pmd_pie_detail_title", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmd_pie_detail_Top {
            get {
                return ResourceManager.GetString("desktop_peltato_pmd_pie_detail_Top", resourceCulture);
            }
        }
        
        internal static string desktop_peltato_pmd_pie_detail_total {
            get {
                return ResourceManager.GetString("desktop_peltato_pmd_pie_detail_total", resourceCulture);
            }
        }
        
        internal static string desktop_virus_pie_detail_chart_summary_total_action_failed {
            get {
                return ResourceManager.GetString("desktop_virus_pie_detail_chart_summary_total_action_failed", resourceCulture);
            }
        }
        
        internal static string desktop_virus_pie_detail_chart_summary_total_action_failed_percent {
            get {
                return ResourceManager.GetString("desktop_virus_pie_detail_chart_summary_total_action_failed_percent", resourceCulture);
            }
        }
        
        internal static string desktop_virus_pie_detail_chart_summary_total_action_successful {
            get {
                return ResourceManager.GetString("desktop_virus_pie_detail_chart_summary_total_action_successful", resourceCulture);
            }
        }
        
        internal static string desktop_virus_pie_detail_chart_summary_total_action_successful_percent {
            get {
                return ResourceManager.GetString("desktop_virus_pie_detail_chart_summary_total_action_successful_percent", resourceCulture);
            }
        }
        
        internal static string desktop_virus_pie_detail_chart_summary_total_virus_infections {
            get {
                return ResourceManager.GetString("desktop_virus_pie_detail_chart_summary_total_virus_infections", resourceCulture);
            }
        }
        
        internal static string desktop_virus_pie_detail_date_format {
            get {
                return ResourceManager.GetString("desktop_virus_pie_detail_date_format", resourceCulture);
            }
        }
        
        internal static string desktop_virus_pie_detail_date_range {
            get {
                return ResourceManager.GetString("desktop_virus_pie_detail_date_range", resourceCulture);
            }
        }
        
        internal static string desktop_virus_pie_detail_header {
            get {
                return ResourceManager.GetString("desktop_virus_pie_detail_header", resourceCulture);
            }
        }
        
        internal static string desktop_virus_pie_detail_ND {
            get {
                return ResourceManager.GetString("desktop_virus_pie_detail_ND", resourceCulture);
            }
        }
        
        internal static string desktop_virus_pie_detail_table_column_detected_by {
            get {
                return ResourceManager.GetString("desktop_virus_pie_detail_table_column_detected_by", resourceCulture);
            }
        }
        
        internal static string desktop_virus_pie_detail_table_column_number_of_action_failed {
            get {
                return ResourceManager.GetString("desktop_virus_pie_detail_table_column_number_of_action_failed", resourceCulture);
            }
        }
        
        internal static string desktop_virus_pie_detail_table_column_number_of_action_successful {
            get {
                return ResourceManager.GetString("desktop_virus_pie_detail_table_column_number_of_action_successful", resourceCulture);
            }
        }
        
        internal static string desktop_virus_pie_detail_table_column_number_of_infections {
            get {
                return ResourceManager.GetString("desktop_virus_pie_detail_table_column_number_of_infections", resourceCulture);
            }
        }
        
        internal static string desktop_virus_pie_detail_table_total {
            get {
                return ResourceManager.GetString("desktop_virus_pie_detail_table_total", resourceCulture);
            }
        }
        
        internal static string desktop_virus_pie_detail_Title {
            get {
                return ResourceManager.GetString("desktop_virus_pie_detail_Title", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_channel_channel {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_channel_channel", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_channel_current {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_channel_current", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_channel_DateFormat {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_channel_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_channel_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_channel_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_channel_incidents {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_channel_incidents", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_channel_increase {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_channel_increase", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_channel_no_data {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_channel_no_data", resourceCulture);
            }
        }
    }
}
