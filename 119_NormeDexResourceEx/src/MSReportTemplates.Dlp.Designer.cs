namespace NormeDex.ResourceEx {
    internal partial class MSReportTemplates {
        
        internal static string DLP_High_risky_event_by_channel_p_channel {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_channel_p_channel", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_channel_p_current {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_channel_p_current", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_channel_p_DateFormat {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_channel_p_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_channel_p_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_channel_p_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_channel_p_incidents {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_channel_p_incidents", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_channel_p_increase {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_channel_p_increase", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_channel_p_no_data {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_channel_p_no_data", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_channel_p_previous {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_channel_p_previous", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_channel_p_title {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_channel_p_title", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_channel_previous {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_channel_previous", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_channel_title {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_channel_title", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_emailsender_current {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_emailsender_current", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_emailsender_DateFormat {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_emailsender_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_emailsender_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_emailsender_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_emailsender_incidents {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_emailsender_incidents", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_emailsender_increase {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_emailsender_increase", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_emailsender_no_data {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_emailsender_no_data", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_emailsender_p_current {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_emailsender_p_current", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_emailsender_p_DateFormat {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_emailsender_p_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_emailsender_p_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_emailsender_p_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_emailsender_p_incidents {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_emailsender_p_incidents", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_emailsender_p_increase {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_emailsender_p_increase", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_emailsender_p_no_data {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_emailsender_p_no_data", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_emailsender_p_previous {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_emailsender_p_previous", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_emailsender_p_sender {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_emailsender_p_sender", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_emailsender_p_title {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_emailsender_p_title", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_emailsender_previous {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_emailsender_previous", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_emailsender_sender {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_emailsender_sender", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_emailsender_title {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_emailsender_title", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_hostname_current {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_hostname_current", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_hostname_DateFormat {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_hostname_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_hostname_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_hostname_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_hostname_hostname {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_hostname_hostname", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_hostname_incidents {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_hostname_incidents", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_hostname_increase {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_hostname_increase", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_hostname_no_data {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_hostname_no_data", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_hostname_p_current {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_hostname_p_current", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_hostname_p_DateFormat {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_hostname_p_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_hostname_p_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_hostname_p_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_hostname_p_hostname {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_hostname_p_hostname", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_hostname_p_incidents {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_hostname_p_incidents", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_hostname_p_increase {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_hostname_p_increase", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_hostname_p_no_data {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_hostname_p_no_data", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_hostname_p_previous {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_hostname_p_previous", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_hostname_p_title {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_hostname_p_title", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_hostname_previous {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_hostname_previous", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_hostname_title {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_hostname_title", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_login_user_tablelist_p_current {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_login_user_tablelist_p_current", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_login_user_tablelist_p_DateFormat {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_login_user_tablelist_p_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_login_user_tablelist_p_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_login_user_tablelist_p_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_login_user_tablelist_p_incidents {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_login_user_tablelist_p_incidents", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_login_user_tablelist_p_increase {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_login_user_tablelist_p_increase", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_login_user_tablelist_p_no_data {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_login_user_tablelist_p_no_data", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_login_user_tablelist_p_previous {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_login_user_tablelist_p_previous", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_login_user_tablelist_p_title {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_login_user_tablelist_p_title", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_login_user_tablelist_p_user {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_login_user_tablelist_p_user", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_lutl_current {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_lutl_current", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_lutl_DateFormat {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_lutl_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_lutl_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_lutl_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_lutl_incidents {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_lutl_incidents", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_lutl_increase {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_lutl_increase", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_lutl_no_data {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_lutl_no_data", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_lutl_previous {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_lutl_previous", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_lutl_title {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_lutl_title", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_lutl_user {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_lutl_user", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_sourceIPaddress_current {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_sourceIPaddress_current", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_sourceIPaddress_DateFormat {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_sourceIPaddress_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_sourceIPaddress_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_sourceIPaddress_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_sourceIPaddress_incidents {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_sourceIPaddress_incidents", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_sourceIPaddress_increase {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_sourceIPaddress_increase", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_sourceIPaddress_ip {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_sourceIPaddress_ip", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_sourceIPaddress_no_data {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_sourceIPaddress_no_data", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_sourceIPaddress_p_current {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_sourceIPaddress_p_current", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_sourceIPaddress_p_DateFormat {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_sourceIPaddress_p_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_sourceIPaddress_p_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_sourceIPaddress_p_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_sourceIPaddress_p_incidents {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_sourceIPaddress_p_incidents", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_sourceIPaddress_p_increase {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_sourceIPaddress_p_increase", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_sourceIPaddress_p_ip {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_sourceIPaddress_p_ip", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_sourceIPaddress_p_no_data {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_sourceIPaddress_p_no_data", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_sourceIPaddress_p_previous {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_sourceIPaddress_p_previous", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_sourceIPaddress_p_title {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_sourceIPaddress_p_title", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_sourceIPaddress_previous {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_sourceIPaddress_previous", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_sourceIPaddress_title {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_sourceIPaddress_title", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_template_current {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_template_current", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_template_DateFormat {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_template_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_template_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_template_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_template_incidents {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_template_incidents", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_template_increase {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_template_increase", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_template_no_data {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_template_no_data", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_template_p_current {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_template_p_current", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_template_p_DateFormat {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_template_p_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_template_p_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_template_p_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_template_p_incidents {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_template_p_incidents", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_template_p_increase {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_template_p_increase", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_template_p_no_data {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_template_p_no_data", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_template_p_previous {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_template_p_previous", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_template_p_template {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_template_p_template", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_template_p_title {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_template_p_title", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_template_previous {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_template_previous", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_template_template {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_template_template", resourceCulture);
            }
        }
        
        internal static string DLP_High_risky_event_by_template_title {
            get {
                return ResourceManager.GetString("DLP_High_risky_event_by_template_title", resourceCulture);
            }
        }
        
        internal static string DLP_match_distribution_by_Channel_pie_DateFormat {
            get {
                return ResourceManager.GetString("DLP_match_distribution_by_Channel_pie_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_match_distribution_by_Channel_pie_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_match_distribution_by_Channel_pie_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_match_distribution_by_Channel_pie_no_data {
            get {
                return ResourceManager.GetString("DLP_match_distribution_by_Channel_pie_no_data", resourceCulture);
            }
        }
        
        internal static string DLP_match_distribution_by_Channel_pie_title {
            get {
                return ResourceManager.GetString("DLP_match_distribution_by_Channel_pie_title", resourceCulture);
            }
        }
        
        internal static string DLP_match_distribution_by_Channel_pie_total {
            get {
                return ResourceManager.GetString("DLP_match_distribution_by_Channel_pie_total", resourceCulture);
            }
        }
        
        internal static string DLP_matched_templates_tablelist_DateFormat {
            get {
                return ResourceManager.GetString("DLP_matched_templates_tablelist_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_matched_templates_tablelist_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_matched_templates_tablelist_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_matched_templates_tablelist_hostname {
            get {
                return ResourceManager.GetString("DLP_matched_templates_tablelist_hostname", resourceCulture);
            }
        }
        
        internal static string DLP_matched_templates_tablelist_incidents {
            get {
                return ResourceManager.GetString("DLP_matched_templates_tablelist_incidents", resourceCulture);
            }
        }
        
        internal static string DLP_matched_templates_tablelist_no_data {
            get {
                return ResourceManager.GetString("DLP_matched_templates_tablelist_no_data", resourceCulture);
            }
        }
        
        internal static string DLP_matched_templates_tablelist_others {
            get {
                return ResourceManager.GetString("DLP_matched_templates_tablelist_others", resourceCulture);
            }
        }
        
        internal static string DLP_matched_templates_tablelist_title {
            get {
                return ResourceManager.GetString("DLP_matched_templates_tablelist_title", resourceCulture);
            }
        }
        
        internal static string DLP_matched_templates_tablelist_total {
            get {
                return ResourceManager.GetString("DLP_matched_templates_tablelist_total", resourceCulture);
            }
        }
        
        internal static string DLP_total_violation_trend_line_Chart_DateFormat {
            get {
                return ResourceManager.GetString("DLP_total_violation_trend_line_Chart_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_total_violation_trend_line_DateFormat {
            get {
                return ResourceManager.GetString("DLP_total_violation_trend_line_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_total_violation_trend_line_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_total_violation_trend_line_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_total_violation_trend_line_incidents {
            get {
                return ResourceManager.GetString("DLP_total_violation_trend_line_incidents", resourceCulture);
            }
        }
        
        internal static string DLP_total_violation_trend_line_no_data {
            get {
                return ResourceManager.GetString("DLP_total_violation_trend_line_no_data", resourceCulture);
            }
        }
        
        internal static string DLP_total_violation_trend_line_RepByDay {
            get {
                return ResourceManager.GetString("DLP_total_violation_trend_line_RepByDay", resourceCulture);
            }
        }
        
        internal static string DLP_total_violation_trend_line_RepByMonth {
            get {
                return ResourceManager.GetString("DLP_total_violation_trend_line_RepByMonth", resourceCulture);
            }
        }
        
        internal static string DLP_total_violation_trend_line_RepByWeek {
            get {
                return ResourceManager.GetString("DLP_total_violation_trend_line_RepByWeek", resourceCulture);
            }
        }
        
        internal static string DLP_total_violation_trend_line_title {
            get {
                return ResourceManager.GetString("DLP_total_violation_trend_line_title", resourceCulture);
            }
        }
        
        internal static string DLP_violation_count_by_cb_Chart_DateFormat {
            get {
                return ResourceManager.GetString("DLP_violation_count_by_cb_Chart_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_violation_count_by_cb_DateFormat {
            get {
                return ResourceManager.GetString("DLP_violation_count_by_cb_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_violation_count_by_cb_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_violation_count_by_cb_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_violation_count_by_cb_incidents {
            get {
                return ResourceManager.GetString("DLP_violation_count_by_cb_incidents", resourceCulture);
            }
        }
        
        internal static string DLP_violation_count_by_cb_no_data {
            get {
                return ResourceManager.GetString("DLP_violation_count_by_cb_no_data", resourceCulture);
            }
        }
        
        internal static string DLP_violation_count_by_cb_RepByDay {
            get {
                return ResourceManager.GetString("DLP_violation_count_by_cb_RepByDay", resourceCulture);
            }
        }
        
        internal static string DLP_violation_count_by_cb_RepByMonth {
            get {
                return ResourceManager.GetString("DLP_violation_count_by_cb_RepByMonth", resourceCulture);
            }
        }
        
        internal static string DLP_violation_count_by_cb_RepByWeek {
            get {
                return ResourceManager.GetString("DLP_violation_count_by_cb_RepByWeek", resourceCulture);
            }
        }
        
        internal static string DLP_violation_count_by_cb_title {
            get {
                return ResourceManager.GetString("DLP_violation_count_by_cb_title", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_Email_tablelist_ChartTotal {
            get {
                return ResourceManager.GetString("DLP_violators_by_Email_tablelist_ChartTotal", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_Email_tablelist_DateFormat {
            get {
                return ResourceManager.GetString("DLP_violators_by_Email_tablelist_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_Email_tablelist_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_violators_by_Email_tablelist_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_Email_tablelist_ND {
            get {
                return ResourceManager.GetString("DLP_violators_by_Email_tablelist_ND", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_Email_tablelist_others {
            get {
                return ResourceManager.GetString("DLP_violators_by_Email_tablelist_others", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_Email_tablelist_Text_Incidents {
            get {
                return ResourceManager.GetString("DLP_violators_by_Email_tablelist_Text_Incidents", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_Email_tablelist_Text_Sender {
            get {
                return ResourceManager.GetString("DLP_violators_by_Email_tablelist_Text_Sender", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_Email_tablelist_Title {
            get {
                return ResourceManager.GetString("DLP_violators_by_Email_tablelist_Title", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_hostname_tablelist_DateFormat {
            get {
                return ResourceManager.GetString("DLP_violators_by_hostname_tablelist_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_hostname_tablelist_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_violators_by_hostname_tablelist_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_hostname_tablelist_hostname {
            get {
                return ResourceManager.GetString("DLP_violators_by_hostname_tablelist_hostname", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_hostname_tablelist_incidents {
            get {
                return ResourceManager.GetString("DLP_violators_by_hostname_tablelist_incidents", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_hostname_tablelist_no_data {
            get {
                return ResourceManager.GetString("DLP_violators_by_hostname_tablelist_no_data", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_hostname_tablelist_others {
            get {
                return ResourceManager.GetString("DLP_violators_by_hostname_tablelist_others", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_hostname_tablelist_title {
            get {
                return ResourceManager.GetString("DLP_violators_by_hostname_tablelist_title", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_hostname_tablelist_total {
            get {
                return ResourceManager.GetString("DLP_violators_by_hostname_tablelist_total", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_recipient_tablelist_DateFormat {
            get {
                return ResourceManager.GetString("DLP_violators_by_recipient_tablelist_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_recipient_tablelist_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_violators_by_recipient_tablelist_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_recipient_tablelist_hostname {
            get {
                return ResourceManager.GetString("DLP_violators_by_recipient_tablelist_hostname", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_recipient_tablelist_incidents {
            get {
                return ResourceManager.GetString("DLP_violators_by_recipient_tablelist_incidents", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_recipient_tablelist_no_data {
            get {
                return ResourceManager.GetString("DLP_violators_by_recipient_tablelist_no_data", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_recipient_tablelist_others {
            get {
                return ResourceManager.GetString("DLP_violators_by_recipient_tablelist_others", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_recipient_tablelist_title {
            get {
                return ResourceManager.GetString("DLP_violators_by_recipient_tablelist_title", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_recipient_tablelist_total {
            get {
                return ResourceManager.GetString("DLP_violators_by_recipient_tablelist_total", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_sourceIP_tablelist_DateFormat {
            get {
                return ResourceManager.GetString("DLP_violators_by_sourceIP_tablelist_DateFormat", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_sourceIP_tablelist_DateFromTo {
            get {
                return ResourceManager.GetString("DLP_violators_by_sourceIP_tablelist_DateFromTo", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_sourceIP_tablelist_hostname {
            get {
                return ResourceManager.GetString("DLP_violators_by_sourceIP_tablelist_hostname", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_sourceIP_tablelist_incidents {
            get {
                return ResourceManager.GetString("DLP_violators_by_sourceIP_tablelist_incidents", resourceCulture);
            }
        }
        
        internal static string DLP_violators_by_sourceIP_tablelist_no_data {
            get {
                return ResourceManager.GetString("DLP_violators_by_sourceIP_tablelist_no_data", resourceCulture);
            }
        }
    }
}
