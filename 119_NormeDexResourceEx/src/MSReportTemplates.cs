/*
 * Maps text keys to static read-only string properties, one property per key, so other code can
 * fetch each piece of report text by a name the compiler checks instead of a string literal. Each
 * getter makes the same single call: ResourceManager.GetString with a key literal equal to the
 * property's own name and with the class's resourceCulture. It returns that result unchanged.
 * Nothing is stored between reads, so every access does a fresh lookup and follows whatever
 * resourceCulture holds at that moment. Keys are grouped by prefix (mailserver_deployment_,
 * mailserver_spyware_, mailserver_top_n_, mailserver_virus_, mainreport_,
 * network_minority_report_), and the properties run in case-insensitive alphabetical order of
 * their keys.
 */
namespace NormeDex.ResourceEx {
    internal partial class MSReportTemplates {
        
        /// <summary>
        /// The basic deployment family starts here. The string literal is tied to the property name
        /// only by being spelled the same, and the compiler checks neither against the resource
        /// table. Renaming the property alone keeps the lookup working. Editing the literal alone
        /// silently points the property at a different entry.
        /// </summary>
        internal static string mailserver_deployment_basic_Text_Pattern_Deploy {
            get {
                // The result of this getter is exactly what GetString returns for this key. No
                // trimming, formatting or substitute text is applied here, so the entry's content,
                // spaces included, reaches the caller as stored.
                return ResourceManager.GetString("mailserver_deployment_basic_Text_Pattern_Deploy", resourceCulture);
            }
        }
        
        /// <summary>
        /// Text_Successful, Text_Successful_Average_Time and Text_Successful_Rate are three
        /// independent keys. The shared prefix creates no link between them, so changing the entry
        /// behind one leaves the other two untouched.
        /// </summary>
        internal static string mailserver_deployment_basic_Text_Successful {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_Text_Successful", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_basic_Text_Successful_Average_Time {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_Text_Successful_Average_Time", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_basic_Text_Successful_Rate {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_Text_Successful_Rate", resourceCulture);
            }
        }
        
        /// <summary>
        /// The three Text_total_ keys have a lowercase total inside the literal, while the
        /// neighbouring Text_ keys capitalise their words. The literal is passed to GetString
        /// exactly as written, so keep its casing when the entry is renamed or the key retyped.
        /// </summary>
        internal static string mailserver_deployment_basic_Text_total_In_Progress {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_Text_total_In_Progress", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_basic_Text_total_Successful {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_Text_total_Successful", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_basic_Text_total_Unsuccessful {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_Text_total_Unsuccessful", resourceCulture);
            }
        }
        
        /// <summary>
        /// Text_Unknown_Command and UnkCom further down are separate keys with separate getters, so
        /// text set for one does not appear through the other. A caller decides which entry it gets
        /// only by which property it reads.
        /// </summary>
        internal static string mailserver_deployment_basic_Text_Unknown_Command {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_Text_Unknown_Command", resourceCulture);
            }
        }
        
        /// <summary>
        /// Text_Unsuccessful likewise stands apart from UnSuc below. The two are separate entries
        /// for every culture, and a wording change made to one is not seen through the other.
        /// </summary>
        internal static string mailserver_deployment_basic_Text_Unsuccessful {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_Text_Unsuccessful", resourceCulture);
            }
        }
        
        /// <summary>
        /// Title sorts after every Text_ key because the order ignores case and 'te' comes before
        /// 'ti'. A new key in this family should be placed by the same rule.
        /// </summary>
        internal static string mailserver_deployment_basic_Title {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// basic_total is a key of its own, distinct from the three Text_total_ keys above. Here
        /// total is the whole remainder of the literal after the family prefix.
        /// </summary>
        internal static string mailserver_deployment_basic_total {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_total", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_basic_UnkCom {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_UnkCom", resourceCulture);
            }
        }
        
        /// <summary>
        /// UnkSt, UnkCom and UnSuc use short suffixes instead of the Text_ style. Each is looked up
        /// exactly as spelled, capitals inside the word included, so UnSuc and Unsuc would be two
        /// different keys to GetString.
        /// </summary>
        internal static string mailserver_deployment_basic_UnkSt {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_UnkSt", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_basic_UnSuc {
            get {
                return ResourceManager.GetString("mailserver_deployment_basic_UnSuc", resourceCulture);
            }
        }
        
        /// <summary>
        /// The detailed family holds nineteen keys. The fail_detailed family below repeats the same
        /// nineteen suffixes in the same order. A suffix added to one family has no match in the
        /// other until a property and an entry are added there as well.
        /// </summary>
        internal static string mailserver_deployment_detailed_DateTimeFormat {
            get {
                return ResourceManager.GetString("mailserver_deployment_detailed_DateTimeFormat", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_detailed_Desc {
            get {
                return ResourceManager.GetString("mailserver_deployment_detailed_Desc", resourceCulture);
            }
        }
        
        /// <summary>
        /// DateTimeFormat and DiffTimeFormat are returned as plain strings. Nothing in this class
        /// applies them to a date or a time span, so whatever the entry holds is handed on for the
        /// caller to use.
        /// </summary>
        internal static string mailserver_deployment_detailed_DiffTimeFormat {
            get {
                return ResourceManager.GetString("mailserver_deployment_detailed_DiffTimeFormat", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_detailed_EngDe {
            get {
                return ResourceManager.GetString("mailserver_deployment_detailed_EngDe", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_detailed_FT {
            get {
                return ResourceManager.GetString("mailserver_deployment_detailed_FT", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_detailed_IProg {
            get {
                return ResourceManager.GetString("mailserver_deployment_detailed_IProg", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_detailed_LUT {
            get {
                return ResourceManager.GetString("mailserver_deployment_detailed_LUT", resourceCulture);
            }
        }
        
        /// <summary>
        /// NA and ND differ by one letter but are separate keys. Reading the wrong one of these two
        /// properties compiles and runs without complaint and simply yields the other entry.
        /// </summary>
        internal static string mailserver_deployment_detailed_NA {
            get {
                return ResourceManager.GetString("mailserver_deployment_detailed_NA", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_detailed_ND {
            get {
                return ResourceManager.GetString("mailserver_deployment_detailed_ND", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_detailed_PatDe {
            get {
                return ResourceManager.GetString("mailserver_deployment_detailed_PatDe", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_detailed_SN {
            get {
                return ResourceManager.GetString("mailserver_deployment_detailed_SN", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_detailed_Suc {
            get {
                return ResourceManager.GetString("mailserver_deployment_detailed_Suc", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_detailed_TA {
            get {
                return ResourceManager.GetString("mailserver_deployment_detailed_TA", resourceCulture);
            }
        }
        
        /// <summary>
        /// Title here and Title in the basic family share a suffix but not a key. The family prefix
        /// is part of every literal, so each family's Title entry is edited on its own.
        /// </summary>
        internal static string mailserver_deployment_detailed_Title {
            get {
                return ResourceManager.GetString("mailserver_deployment_detailed_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// TOut sorts after Title and before TTR because case is ignored: 'tit' &lt; 'tou' &lt;
        /// 'ttr'.
        /// </summary>
        internal static string mailserver_deployment_detailed_TOut {
            get {
                return ResourceManager.GetString("mailserver_deployment_detailed_TOut", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_detailed_TTR {
            get {
                return ResourceManager.GetString("mailserver_deployment_detailed_TTR", resourceCulture);
            }
        }
        
        /// <summary>
        /// UnkCom, UnkSt and UnSuc reappear under the detailed prefix. Their entries are
        /// independent of the basic family's keys with the same suffixes.
        /// </summary>
        internal static string mailserver_deployment_detailed_UnkCom {
            get {
                return ResourceManager.GetString("mailserver_deployment_detailed_UnkCom", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_detailed_UnkSt {
            get {
                return ResourceManager.GetString("mailserver_deployment_detailed_UnkSt", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_detailed_UnSuc {
            get {
                return ResourceManager.GetString("mailserver_deployment_detailed_UnSuc", resourceCulture);
            }
        }
        
        /// <summary>
        /// fail_detailed begins here and mirrors the detailed keys suffix for suffix. In each
        /// getter the only difference is the fail_ segment of the literal. A getter copied from the
        /// detailed family without inserting fail_ would read the detailed entry instead, with no
        /// error.
        /// </summary>
        internal static string mailserver_deployment_fail_detailed_DateTimeFormat {
            get {
                return ResourceManager.GetString("mailserver_deployment_fail_detailed_DateTimeFormat", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_fail_detailed_Desc {
            get {
                return ResourceManager.GetString("mailserver_deployment_fail_detailed_Desc", resourceCulture);
            }
        }
        
        /// <summary>
        /// The format keys here are separate from the detailed family's DateTimeFormat and
        /// DiffTimeFormat. The fail_detailed entries can therefore hold a different pattern in any
        /// culture without affecting the detailed family.
        /// </summary>
        internal static string mailserver_deployment_fail_detailed_DiffTimeFormat {
            get {
                return ResourceManager.GetString("mailserver_deployment_fail_detailed_DiffTimeFormat", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_fail_detailed_EngDe {
            get {
                return ResourceManager.GetString("mailserver_deployment_fail_detailed_EngDe", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_fail_detailed_FT {
            get {
                return ResourceManager.GetString("mailserver_deployment_fail_detailed_FT", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_fail_detailed_IProg {
            get {
                return ResourceManager.GetString("mailserver_deployment_fail_detailed_IProg", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_fail_detailed_LUT {
            get {
                return ResourceManager.GetString("mailserver_deployment_fail_detailed_LUT", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_fail_detailed_NA {
            get {
                return ResourceManager.GetString("mailserver_deployment_fail_detailed_NA", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_fail_detailed_ND {
            get {
                return ResourceManager.GetString("mailserver_deployment_fail_detailed_ND", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_fail_detailed_PatDe {
            get {
                return ResourceManager.GetString("mailserver_deployment_fail_detailed_PatDe", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_fail_detailed_SN {
            get {
                return ResourceManager.GetString("mailserver_deployment_fail_detailed_SN", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_fail_detailed_Suc {
            get {
                return ResourceManager.GetString("mailserver_deployment_fail_detailed_Suc", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_fail_detailed_TA {
            get {
                return ResourceManager.GetString("mailserver_deployment_fail_detailed_TA", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_fail_detailed_Title {
            get {
                return ResourceManager.GetString("mailserver_deployment_fail_detailed_Title", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_fail_detailed_TOut {
            get {
                return ResourceManager.GetString("mailserver_deployment_fail_detailed_TOut", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_fail_detailed_TTR {
            get {
                return ResourceManager.GetString("mailserver_deployment_fail_detailed_TTR", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_fail_detailed_UnkCom {
            get {
                return ResourceManager.GetString("mailserver_deployment_fail_detailed_UnkCom", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_fail_detailed_UnkSt {
            get {
                return ResourceManager.GetString("mailserver_deployment_fail_detailed_UnkSt", resourceCulture);
            }
        }
        
        internal static string mailserver_deployment_fail_detailed_UnSuc {
            get {
                return ResourceManager.GetString("mailserver_deployment_fail_detailed_UnSuc", resourceCulture);
            }
        }
        
        /// <summary>
        /// The spyware pie family spells its date keys date_range and DateFormat. The virus
        /// families use date_range and date_format instead. Each literal must match its own entry
        /// exactly as spelled in that family.
        /// </summary>
        internal static string mailserver_spyware_pie_detail_date_range {
            get {
                return ResourceManager.GetString("mailserver_spyware_pie_detail_date_range", resourceCulture);
            }
        }
        
        internal static string mailserver_spyware_pie_detail_DateFormat {
            get {
                return ResourceManager.GetString("mailserver_spyware_pie_detail_DateFormat", resourceCulture);
            }
        }
        
        /// <summary>
        /// H1 to H4 and T2 to T5 are fixed literal keys, not indices. No getter here takes a
        /// number, so code wanting one of them reads that property by name. Another numbered key
        /// needs both a new property and a new entry.
        /// </summary>
        internal static string mailserver_spyware_pie_detail_H1 {
            get {
                return ResourceManager.GetString("mailserver_spyware_pie_detail_H1", resourceCulture);
            }
        }
        
        internal static string mailserver_spyware_pie_detail_H2 {
            get {
                return ResourceManager.GetString("mailserver_spyware_pie_detail_H2", resourceCulture);
            }
        }
        
        internal static string mailserver_spyware_pie_detail_H3 {
            get {
                return ResourceManager.GetString("mailserver_spyware_pie_detail_H3", resourceCulture);
            }
        }
        
        internal static string mailserver_spyware_pie_detail_H4 {
            get {
                return ResourceManager.GetString("mailserver_spyware_pie_detail_H4", resourceCulture);
            }
        }
        
        /// <summary>
        /// Header sorts after H4 because, ignoring case, the digit 4 comes before the letter e.
        /// </summary>
        internal static string mailserver_spyware_pie_detail_Header {
            get {
                return ResourceManager.GetString("mailserver_spyware_pie_detail_Header", resourceCulture);
            }
        }
        
        /// <summary>
        /// The spyware pie family and both top_n infected-sender and spyware families spell this
        /// suffix No_Data. The virus, deployment and network families use ND. Code that picks a
        /// suffix by convention must check which spelling its family uses.
        /// </summary>
        internal static string mailserver_spyware_pie_detail_No_Data {
            get {
                return ResourceManager.GetString("mailserver_spyware_pie_detail_No_Data", resourceCulture);
            }
        }
        
        internal static string mailserver_spyware_pie_detail_T2 {
            get {
                return ResourceManager.GetString("mailserver_spyware_pie_detail_T2", resourceCulture);
            }
        }
        
        internal static string mailserver_spyware_pie_detail_T3 {
            get {
                return ResourceManager.GetString("mailserver_spyware_pie_detail_T3", resourceCulture);
            }
        }
        
        internal static string mailserver_spyware_pie_detail_T4 {
            get {
                return ResourceManager.GetString("mailserver_spyware_pie_detail_T4", resourceCulture);
            }
        }
        
        internal static string mailserver_spyware_pie_detail_T5 {
            get {
                return ResourceManager.GetString("mailserver_spyware_pie_detail_T5", resourceCulture);
            }
        }
        
        /// <summary>
        /// title here is lowercase, while the deployment families use Title. The literal keeps this
        /// family's casing. Alphabetical order places title, Top and total as 'tit' &lt; 'top' &lt;
        /// 'tot'.
        /// </summary>
        internal static string mailserver_spyware_pie_detail_title {
            get {
                return ResourceManager.GetString("mailserver_spyware_pie_detail_title", resourceCulture);
            }
        }
        
        internal static string mailserver_spyware_pie_detail_Top {
            get {
                return ResourceManager.GetString("mailserver_spyware_pie_detail_Top", resourceCulture);
            }
        }
        
        internal static string mailserver_spyware_pie_detail_total {
            get {
                return ResourceManager.GetString("mailserver_spyware_pie_detail_total", resourceCulture);
            }
        }
        
        /// <summary>
        /// The top_n_infected_emailsender family has headers H1 to H3 plus the single-letter keys x
        /// and y. The single letters are the complete suffix, and nothing is appended to them at
        /// lookup.
        /// </summary>
        internal static string mailserver_top_n_infected_emailsender_date_range {
            get {
                return ResourceManager.GetString("mailserver_top_n_infected_emailsender_date_range", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_infected_emailsender_DateFormat {
            get {
                return ResourceManager.GetString("mailserver_top_n_infected_emailsender_DateFormat", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_infected_emailsender_H1 {
            get {
                return ResourceManager.GetString("mailserver_top_n_infected_emailsender_H1", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_infected_emailsender_H2 {
            get {
                return ResourceManager.GetString("mailserver_top_n_infected_emailsender_H2", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_infected_emailsender_H3 {
            get {
                return ResourceManager.GetString("mailserver_top_n_infected_emailsender_H3", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_infected_emailsender_No_Data {
            get {
                return ResourceManager.GetString("mailserver_top_n_infected_emailsender_No_Data", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_infected_emailsender_title {
            get {
                return ResourceManager.GetString("mailserver_top_n_infected_emailsender_title", resourceCulture);
            }
        }
        
        /// <summary>
        /// TopN and Total differ only after 'To'. Ignoring case, 'p' comes before 't', which puts
        /// TopN first.
        /// </summary>
        internal static string mailserver_top_n_infected_emailsender_TopN {
            get {
                return ResourceManager.GetString("mailserver_top_n_infected_emailsender_TopN", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_infected_emailsender_Total {
            get {
                return ResourceManager.GetString("mailserver_top_n_infected_emailsender_Total", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_infected_emailsender_x {
            get {
                return ResourceManager.GetString("mailserver_top_n_infected_emailsender_x", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_infected_emailsender_y {
            get {
                return ResourceManager.GetString("mailserver_top_n_infected_emailsender_y", resourceCulture);
            }
        }
        
        /// <summary>
        /// The top_n_spyware_bar_detail family has the same suffixes as the infected-sender family
        /// except H3 and Total, so its header keys stop at H2.
        /// </summary>
        internal static string mailserver_top_n_spyware_bar_detail_date_range {
            get {
                return ResourceManager.GetString("mailserver_top_n_spyware_bar_detail_date_range", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_spyware_bar_detail_DateFormat {
            get {
                return ResourceManager.GetString("mailserver_top_n_spyware_bar_detail_DateFormat", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_spyware_bar_detail_H1 {
            get {
                return ResourceManager.GetString("mailserver_top_n_spyware_bar_detail_H1", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_spyware_bar_detail_H2 {
            get {
                return ResourceManager.GetString("mailserver_top_n_spyware_bar_detail_H2", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_spyware_bar_detail_No_Data {
            get {
                return ResourceManager.GetString("mailserver_top_n_spyware_bar_detail_No_Data", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_spyware_bar_detail_title {
            get {
                return ResourceManager.GetString("mailserver_top_n_spyware_bar_detail_title", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_spyware_bar_detail_TopN {
            get {
                return ResourceManager.GetString("mailserver_top_n_spyware_bar_detail_TopN", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_spyware_bar_detail_x {
            get {
                return ResourceManager.GetString("mailserver_top_n_spyware_bar_detail_x", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_spyware_bar_detail_y {
            get {
                return ResourceManager.GetString("mailserver_top_n_spyware_bar_detail_y", resourceCulture);
            }
        }
        
        /// <summary>
        /// The top_n_virus_bar_detail family uses lowercase words joined by underscores, such as
        /// chart_x_axis_title and date_format, except for ND and Title. Each literal follows that
        /// spelling exactly.
        /// </summary>
        internal static string mailserver_top_n_virus_bar_detail_chart_x_axis_title {
            get {
                return ResourceManager.GetString("mailserver_top_n_virus_bar_detail_chart_x_axis_title", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_virus_bar_detail_chart_y_axis_title {
            get {
                return ResourceManager.GetString("mailserver_top_n_virus_bar_detail_chart_y_axis_title", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_virus_bar_detail_date_format {
            get {
                return ResourceManager.GetString("mailserver_top_n_virus_bar_detail_date_format", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_virus_bar_detail_date_range {
            get {
                return ResourceManager.GetString("mailserver_top_n_virus_bar_detail_date_range", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_virus_bar_detail_header {
            get {
                return ResourceManager.GetString("mailserver_top_n_virus_bar_detail_header", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_virus_bar_detail_ND {
            get {
                return ResourceManager.GetString("mailserver_top_n_virus_bar_detail_ND", resourceCulture);
            }
        }
        
        /// <summary>
        /// The three table_column_ keys sort as detected_by, number_of_infections, virus_name.
        /// Another column key would sit among them by the same case-insensitive rule.
        /// </summary>
        internal static string mailserver_top_n_virus_bar_detail_table_column_detected_by {
            get {
                return ResourceManager.GetString("mailserver_top_n_virus_bar_detail_table_column_detected_by", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_virus_bar_detail_table_column_number_of_infections {
            get {
                return ResourceManager.GetString("mailserver_top_n_virus_bar_detail_table_column_number_of_infections", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_virus_bar_detail_table_column_virus_name {
            get {
                return ResourceManager.GetString("mailserver_top_n_virus_bar_detail_table_column_virus_name", resourceCulture);
            }
        }
        
        internal static string mailserver_top_n_virus_bar_detail_Title {
            get {
                return ResourceManager.GetString("mailserver_top_n_virus_bar_detail_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The virus pie family pairs the chart_summary totals for action_failed and
        /// action_successful with _percent keys. total_virus_infections has no _percent partner.
        /// Each of the five is a separate entry.
        /// </summary>
        internal static string mailserver_virus_pie_detail_chart_summary_total_action_failed {
            get {
                return ResourceManager.GetString("mailserver_virus_pie_detail_chart_summary_total_action_failed", resourceCulture);
            }
        }
        
        internal static string mailserver_virus_pie_detail_chart_summary_total_action_failed_percent {
            get {
                return ResourceManager.GetString("mailserver_virus_pie_detail_chart_summary_total_action_failed_percent", resourceCulture);
            }
        }
        
        internal static string mailserver_virus_pie_detail_chart_summary_total_action_successful {
            get {
                return ResourceManager.GetString("mailserver_virus_pie_detail_chart_summary_total_action_successful", resourceCulture);
            }
        }
        
        internal static string mailserver_virus_pie_detail_chart_summary_total_action_successful_percent {
            get {
                return ResourceManager.GetString("mailserver_virus_pie_detail_chart_summary_total_action_successful_percent", resourceCulture);
            }
        }
        
        internal static string mailserver_virus_pie_detail_chart_summary_total_virus_infections {
            get {
                return ResourceManager.GetString("mailserver_virus_pie_detail_chart_summary_total_virus_infections", resourceCulture);
            }
        }
        
        internal static string mailserver_virus_pie_detail_date_format {
            get {
                return ResourceManager.GetString("mailserver_virus_pie_detail_date_format", resourceCulture);
            }
        }
        
        internal static string mailserver_virus_pie_detail_date_range {
            get {
                return ResourceManager.GetString("mailserver_virus_pie_detail_date_range", resourceCulture);
            }
        }
        
        internal static string mailserver_virus_pie_detail_header {
            get {
                return ResourceManager.GetString("mailserver_virus_pie_detail_header", resourceCulture);
            }
        }
        
        internal static string mailserver_virus_pie_detail_ND {
            get {
                return ResourceManager.GetString("mailserver_virus_pie_detail_ND", resourceCulture);
            }
        }
        
        /// <summary>
        /// This family has four table_column_ keys, against three in the virus bar family.
        /// detected_by and number_of_infections appear in both, but the prefixes keep them as
        /// different entries.
        /// </summary>
        internal static string mailserver_virus_pie_detail_table_column_detected_by {
            get {
                return ResourceManager.GetString("mailserver_virus_pie_detail_table_column_detected_by", resourceCulture);
            }
        }
        
        internal static string mailserver_virus_pie_detail_table_column_number_of_action_failed {
            get {
                return ResourceManager.GetString("mailserver_virus_pie_detail_table_column_number_of_action_failed", resourceCulture);
            }
        }
        
        internal static string mailserver_virus_pie_detail_table_column_number_of_action_successful {
            get {
                return ResourceManager.GetString("mailserver_virus_pie_detail_table_column_number_of_action_successful", resourceCulture);
            }
        }
        
        internal static string mailserver_virus_pie_detail_table_column_number_of_infections {
            get {
                return ResourceManager.GetString("mailserver_virus_pie_detail_table_column_number_of_infections", resourceCulture);
            }
        }
        
        /// <summary>
        /// table_total sits between the table_column_ keys and Title because, ignoring case,
        /// 'table_c' &lt; 'table_t' &lt; 'title'.
        /// </summary>
        internal static string mailserver_virus_pie_detail_table_total {
            get {
                return ResourceManager.GetString("mailserver_virus_pie_detail_table_total", resourceCulture);
            }
        }
        
        internal static string mailserver_virus_pie_detail_Title {
            get {
                return ResourceManager.GetString("mailserver_virus_pie_detail_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The mainreport family has no segment between its prefix and the suffix, unlike the
        /// mailserver families. Its nine keys run from consolidated_report to title.
        /// </summary>
        internal static string mainreport_consolidated_report {
            get {
                return ResourceManager.GetString("mainreport_consolidated_report", resourceCulture);
            }
        }
        
        /// <summary>
        /// mainreport_date_format, mailserver_top_n_virus_bar_detail_date_format and
        /// mailserver_virus_pie_detail_date_format are three keys. Updating the entry for one
        /// leaves the other two as they were.
        /// </summary>
        internal static string mainreport_date_format {
            get {
                return ResourceManager.GetString("mainreport_date_format", resourceCulture);
            }
        }
        
        internal static string mainreport_date_range {
            get {
                return ResourceManager.GetString("mainreport_date_range", resourceCulture);
            }
        }
        
        /// <summary>
        /// date_time_format follows date_range because 'date_r' sorts before 'date_t'. It is a
        /// separate entry from date_format.
        /// </summary>
        internal static string mainreport_date_time_format {
            get {
                return ResourceManager.GetString("mainreport_date_time_format", resourceCulture);
            }
        }
        
        internal static string mainreport_generation_time {
            get {
                return ResourceManager.GetString("mainreport_generation_time", resourceCulture);
            }
        }
        
        internal static string mainreport_page_of {
            get {
                return ResourceManager.GetString("mainreport_page_of", resourceCulture);
            }
        }
        
        internal static string mainreport_report_by {
            get {
                return ResourceManager.GetString("mainreport_report_by", resourceCulture);
            }
        }
        
        internal static string mainreport_report_content {
            get {
                return ResourceManager.GetString("mainreport_report_content", resourceCulture);
            }
        }
        
        internal static string mainreport_title {
            get {
                return ResourceManager.GetString("mainreport_title", resourceCulture);
            }
        }
        
        /// <summary>
        /// This key ends in an underscore with nothing after it. The trailing underscore is part of
        /// the literal and must stay, because the key without it is a different string.
        /// </summary>
        internal static string network_minority_report_high_risk_clients_ {
            get {
                return ResourceManager.GetString("network_minority_report_high_risk_clients_", resourceCulture);
            }
        }
        
        /// <summary>
        /// The high_risk_clients family mixes short suffixes (IPAd, NA, ND, NumDet, PropSrc,
        /// RisCli) with Text_Top and Title. Each is passed exactly as spelled, capitals included.
        /// </summary>
        internal static string network_minority_report_high_risk_clients_IPAd {
            get {
                return ResourceManager.GetString("network_minority_report_high_risk_clients_IPAd", resourceCulture);
            }
        }
        
        internal static string network_minority_report_high_risk_clients_NA {
            get {
                return ResourceManager.GetString("network_minority_report_high_risk_clients_NA", resourceCulture);
            }
        }
        
        internal static string network_minority_report_high_risk_clients_ND {
            get {
                return ResourceManager.GetString("network_minority_report_high_risk_clients_ND", resourceCulture);
            }
        }
        
        internal static string network_minority_report_high_risk_clients_NumDet {
            get {
                return ResourceManager.GetString("network_minority_report_high_risk_clients_NumDet", resourceCulture);
            }
        }
        
        internal static string network_minority_report_high_risk_clients_PropSrc {
            get {
                return ResourceManager.GetString("network_minority_report_high_risk_clients_PropSrc", resourceCulture);
            }
        }
        
        internal static string network_minority_report_high_risk_clients_RisCli {
            get {
                return ResourceManager.GetString("network_minority_report_high_risk_clients_RisCli", resourceCulture);
            }
        }
        
        /// <summary>
        /// Text_Top sorts before Title because, ignoring case, 'te' comes before 'ti'.
        /// </summary>
        internal static string network_minority_report_high_risk_clients_Text_Top {
            get {
                return ResourceManager.GetString("network_minority_report_high_risk_clients_Text_Top", resourceCulture);
            }
        }
        
        internal static string network_minority_report_high_risk_clients_Title {
            get {
                return ResourceManager.GetString("network_minority_report_high_risk_clients_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The incident_summary family is the largest in this class, with thirty-eight keys. Many
        /// of its suffixes are protocol names such as CIFS, DNS and SMTP, written in upper case in
        /// the literal and passed as written.
        /// </summary>
        internal static string network_minority_report_incident_summary_Auth {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_Auth", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_CIFS {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_CIFS", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_DateFormat {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_DateFormat", resourceCulture);
            }
        }
        
        /// <summary>
        /// DateFormat and DateRange in this family use the capitalised spelling, not the date_range
        /// style of the mailserver families.
        /// </summary>
        internal static string network_minority_report_incident_summary_DateRange {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_DateRange", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_DetecProto {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_DetecProto", resourceCulture);
            }
        }
        
        /// <summary>
        /// DetectionType and DetecType are two keys that differ only in spelling, and each getter
        /// reads its own entry. Case-insensitive order puts DetecProto, DetectionType, DetecType in
        /// that sequence: 'p' &lt; 't', then 'i' &lt; 'y'.
        /// </summary>
        internal static string network_minority_report_incident_summary_DetectionType {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_DetectionType", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_DetecType {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_DetecType", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_DHCP {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_DHCP", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_DNS {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_DNS", resourceCulture);
            }
        }
        
        /// <summary>
        /// Frad sorts before FTP because 'fr' &lt; 'ft' when case is ignored. The capitals in FTP
        /// do not move it ahead.
        /// </summary>
        internal static string network_minority_report_incident_summary_Frad {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_Frad", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_FTP {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_FTP", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_HTTP {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_HTTP", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_ICMP {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_ICMP", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_IM {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_IM", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_IRC {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_IRC", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_LDAP {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_LDAP", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_ND {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_ND", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_NumIncident {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_NumIncident", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_Oth {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_Oth", resourceCulture);
            }
        }
        
        /// <summary>
        /// P2P and POP3 contain digits. A digit in a suffix is ordinary text in the literal, and
        /// 'p2' precedes 'po' because digits sort before letters.
        /// </summary>
        internal static string network_minority_report_incident_summary_P2P {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_P2P", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_POP3 {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_POP3", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_RA {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_RA", resourceCulture);
            }
        }
        
        /// <summary>
        /// RepByDay, RepByMonth and RepByWeek are three fixed keys. No getter builds the name from
        /// a period value, so another period needs its own property and entry.
        /// </summary>
        internal static string network_minority_report_incident_summary_RepByDay {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_RepByDay", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_RepByMonth {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_RepByMonth", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_RepByWeek {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_RepByWeek", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_SG {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_SG", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_SMTP {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_SMTP", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_SNMP {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_SNMP", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_SQL {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_SQL", resourceCulture);
            }
        }
        
        /// <summary>
        /// SubTitle comes after SQL because 'sq' &lt; 'su'. It is a separate key from this family's
        /// Title.
        /// </summary>
        internal static string network_minority_report_incident_summary_SubTitle {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_SubTitle", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_TCP {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_TCP", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_TFTP {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_TFTP", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_Title {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_Title", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_Total {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_Total", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_UDP {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_UDP", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_Unk {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_Unk", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_VM {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_VM", resourceCulture);
            }
        }
        
        internal static string network_minority_report_incident_summary_WM {
            get {
                return ResourceManager.GetString("network_minority_report_incident_summary_WM", resourceCulture);
            }
        }
        
        /// <summary>
        /// summary_risks_ also ends in an underscore, like high_risk_clients_. This family reuses
        /// the incident_summary suffixes Auth, CIFS, DateRange, DetecProto and DetecType under its
        /// own prefix, so those entries are independent of the incident_summary ones.
        /// </summary>
        internal static string network_minority_report_summary_risks_ {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_Auth {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_Auth", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_CIFS {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_CIFS", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_DateRange {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_DateRange", resourceCulture);
            }
        }
        
        internal static string network_minority_report_summary_risks_DetecProto {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_DetecProto", resourceCulture);
            }
        }
        
        /// <summary>
        /// DetecType is the last property. This family has no DetectionType key, unlike
        /// incident_summary, so only the shorter spelling exists under the summary_risks prefix.
        /// </summary>
        internal static string network_minority_report_summary_risks_DetecType {
            get {
                return ResourceManager.GetString("network_minority_report_summary_risks_DetecType", resourceCulture);
            }
        }
    }
}
