/*
 * Returns localized report text as read-only static string properties, one per resource key. Every
 * getter hands its key literal, which matches its own property name, to ResourceManager.GetString
 * along with the shared resourceCulture, and returns the result directly. Nothing is stored
 * between reads, so each read is a fresh lookup that reflects whatever resourceCulture holds at
 * that moment. The properties do not depend on one another and can be read in any order.
 */
namespace NormeDex.ResourceEx {
    internal partial class MSReportTemplates {

        /// <summary>
        /// Every getter has this shape: the string literal is the lookup key, and it matches the
        /// property name. The two are independent. Renaming the property with a refactoring leaves
        /// the key unchanged and the lookup still works. Editing only the literal points the
        /// property at a different resource entry.
        /// </summary>
        internal static string overall_top_n_dcs_bar_detail_header {
            get {
                // resourceCulture is passed on every call rather than captured once. Assigning
                // another culture to it changes what later reads of any property return. Strings a
                // caller already holds keep the text from the earlier culture.
                return ResourceManager.GetString("overall_top_n_dcs_bar_detail_header", resourceCulture);
            }
        }
        
        /// <summary>
        /// The dcs family holds five keys: header, ND, two table column captions and Title. Its
        /// column keys end like the virus bar family's columns but are separate entries, so
        /// translating one leaves the other as it was.
        /// </summary>
        internal static string overall_top_n_dcs_bar_detail_ND {
            get {
                // If ResourceManager is the standard System.Resources.ResourceManager, a key found
                // in neither the requested culture nor its fallback resources returns null instead
                // of throwing. A caller that formats or measures this value must therefore be
                // ready for null.
                return ResourceManager.GetString("overall_top_n_dcs_bar_detail_ND", resourceCulture);
            }
        }
        
        /// <summary>
        /// The getters do no formatting and no caching. Reading the same property inside a loop
        /// repeats the lookup each time. Copying it to a local first gives the same text, provided
        /// resourceCulture does not change between the reads.
        /// </summary>
        internal static string overall_top_n_dcs_bar_detail_table_column_number_of_infections {
            get {
                // With the standard resource manager, a null resourceCulture makes the lookup use
                // the current thread's UI culture. The result can then differ between threads that
                // run with different UI cultures.
                return ResourceManager.GetString("overall_top_n_dcs_bar_detail_table_column_number_of_infections", resourceCulture);
            }
        }
        
        /// <summary>
        /// The dcs table has captions for the infection count and the virus name only. Unlike the
        /// virus bar and pie families, it has no detected_by column key.
        /// </summary>
        internal static string overall_top_n_dcs_bar_detail_table_column_virus_name {
            get {
                return ResourceManager.GetString("overall_top_n_dcs_bar_detail_table_column_virus_name", resourceCulture);
            }
        }
        
        /// <summary>
        /// Title is capitalised here, while the spyware family below uses lowercase title. The
        /// literal is matched as written, so keep its capitalisation when the entry is renamed or
        /// copied.
        /// </summary>
        internal static string overall_top_n_dcs_bar_detail_Title {
            get {
                return ResourceManager.GetString("overall_top_n_dcs_bar_detail_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The spyware family has fifteen keys, from date_range through y. Its date format key is
        /// spelled DateFormat, whereas the virus bar and pie families below use date_format. A key
        /// name copied from a neighbouring family has to be changed to this family's spelling.
        /// </summary>
        internal static string overall_top_n_spyware_bar_detail_date_range {
            get {
                return ResourceManager.GetString("overall_top_n_spyware_bar_detail_date_range", resourceCulture);
            }
        }
        
        /// <summary>
        /// The getter returns the text exactly as stored for the active culture. It does no parsing
        /// or checking, so whatever the resource holds reaches the caller unchanged.
        /// </summary>
        internal static string overall_top_n_spyware_bar_detail_DateFormat {
            get {
                return ResourceManager.GetString("overall_top_n_spyware_bar_detail_DateFormat", resourceCulture);
            }
        }
        
        /// <summary>
        /// desktop, fileserver, gateway, mailserver and network in this family each have a
        /// counterpart in the virus bar family and in the pie family, fifteen keys across the
        /// three. Changing the wording for one family does not carry over to the others.
        /// </summary>
        internal static string overall_top_n_spyware_bar_detail_desktop {
            get {
                return ResourceManager.GetString("overall_top_n_spyware_bar_detail_desktop", resourceCulture);
            }
        }
        
        internal static string overall_top_n_spyware_bar_detail_fileserver {
            get {
                return ResourceManager.GetString("overall_top_n_spyware_bar_detail_fileserver", resourceCulture);
            }
        }
        
        internal static string overall_top_n_spyware_bar_detail_gateway {
            get {
                return ResourceManager.GetString("overall_top_n_spyware_bar_detail_gateway", resourceCulture);
            }
        }
        
        /// <summary>
        /// H1 and H2 exist only in this family. Neither the virus bar family nor the pie family
        /// declares a key with these endings.
        /// </summary>
        internal static string overall_top_n_spyware_bar_detail_H1 {
            get {
                return ResourceManager.GetString("overall_top_n_spyware_bar_detail_H1", resourceCulture);
            }
        }
        
        internal static string overall_top_n_spyware_bar_detail_H2 {
            get {
                return ResourceManager.GetString("overall_top_n_spyware_bar_detail_H2", resourceCulture);
            }
        }
        
        internal static string overall_top_n_spyware_bar_detail_mailserver {
            get {
                return ResourceManager.GetString("overall_top_n_spyware_bar_detail_mailserver", resourceCulture);
            }
        }
        
        internal static string overall_top_n_spyware_bar_detail_network {
            get {
                return ResourceManager.GetString("overall_top_n_spyware_bar_detail_network", resourceCulture);
            }
        }
        
        /// <summary>
        /// This family spells the key No_Data. VirusInfectionByTypeAndProductType and
        /// VirusNameVsInfections_10 use no_data, so the three are distinct keys even though they
        /// read alike.
        /// </summary>
        internal static string overall_top_n_spyware_bar_detail_No_Data {
            get {
                return ResourceManager.GetString("overall_top_n_spyware_bar_detail_No_Data", resourceCulture);
            }
        }
        
        /// <summary>
        /// This family uses lowercase title, while the dcs, virus bar, all_entities and pie
        /// families use Title. Each property names its own key, so the two spellings never collide.
        /// </summary>
        internal static string overall_top_n_spyware_bar_detail_title {
            get {
                return ResourceManager.GetString("overall_top_n_spyware_bar_detail_title", resourceCulture);
            }
        }
        
        /// <summary>
        /// TopN has no counterpart in the virus bar or pie families. Code that reads it only makes
        /// sense for this family.
        /// </summary>
        internal static string overall_top_n_spyware_bar_detail_TopN {
            get {
                return ResourceManager.GetString("overall_top_n_spyware_bar_detail_TopN", resourceCulture);
            }
        }
        
        internal static string overall_top_n_spyware_bar_detail_unknown {
            get {
                return ResourceManager.GetString("overall_top_n_spyware_bar_detail_unknown", resourceCulture);
            }
        }
        
        /// <summary>
        /// x and y are looked up under these short keys exactly. The virus bar family uses the
        /// longer chart_x_axis_title and chart_y_axis_title keys instead.
        /// </summary>
        internal static string overall_top_n_spyware_bar_detail_x {
            get {
                return ResourceManager.GetString("overall_top_n_spyware_bar_detail_x", resourceCulture);
            }
        }
        
        internal static string overall_top_n_spyware_bar_detail_y {
            get {
                return ResourceManager.GetString("overall_top_n_spyware_bar_detail_y", resourceCulture);
            }
        }
        
        /// <summary>
        /// The virus bar family holds sixteen keys. Besides the location keys it shares by name
        /// with the spyware family, it adds chart axis titles, header, ND and three table column
        /// captions. It has none of spyware's H1, H2, TopN, No_Data, x or y.
        /// </summary>
        internal static string overall_top_n_virus_bar_detail_chart_x_axis_title {
            get {
                return ResourceManager.GetString("overall_top_n_virus_bar_detail_chart_x_axis_title", resourceCulture);
            }
        }
        
        internal static string overall_top_n_virus_bar_detail_chart_y_axis_title {
            get {
                return ResourceManager.GetString("overall_top_n_virus_bar_detail_chart_y_axis_title", resourceCulture);
            }
        }
        
        /// <summary>
        /// Here the format key is date_format in snake case. If the lookup is case-sensitive,
        /// DateFormat would not find this entry, so the literal must match exactly.
        /// </summary>
        internal static string overall_top_n_virus_bar_detail_date_format {
            get {
                return ResourceManager.GetString("overall_top_n_virus_bar_detail_date_format", resourceCulture);
            }
        }
        
        /// <summary>
        /// date_range keeps its underscore in the spyware, virus bar and pie families. It is
        /// daterange in the two virus infection families and the web family, and Text_Date_Range in
        /// the spam, Top10SecurityViolation and VirusEntryPointAnalysis_10 families.
        /// </summary>
        internal static string overall_top_n_virus_bar_detail_date_range {
            get {
                return ResourceManager.GetString("overall_top_n_virus_bar_detail_date_range", resourceCulture);
            }
        }
        
        internal static string overall_top_n_virus_bar_detail_desktop {
            get {
                return ResourceManager.GetString("overall_top_n_virus_bar_detail_desktop", resourceCulture);
            }
        }
        
        internal static string overall_top_n_virus_bar_detail_fileserver {
            get {
                return ResourceManager.GetString("overall_top_n_virus_bar_detail_fileserver", resourceCulture);
            }
        }
        
        internal static string overall_top_n_virus_bar_detail_gateway {
            get {
                return ResourceManager.GetString("overall_top_n_virus_bar_detail_gateway", resourceCulture);
            }
        }
        
        /// <summary>
        /// header exists in the dcs, virus bar and pie families as three separate keys. The
        /// all_entities family has only table_header, while the pie family has both header and
        /// table_header.
        /// </summary>
        internal static string overall_top_n_virus_bar_detail_header {
            get {
                return ResourceManager.GetString("overall_top_n_virus_bar_detail_header", resourceCulture);
            }
        }
        
        internal static string overall_top_n_virus_bar_detail_mailserver {
            get {
                return ResourceManager.GetString("overall_top_n_virus_bar_detail_mailserver", resourceCulture);
            }
        }
        
        internal static string overall_top_n_virus_bar_detail_ND {
            get {
                return ResourceManager.GetString("overall_top_n_virus_bar_detail_ND", resourceCulture);
            }
        }
        
        internal static string overall_top_n_virus_bar_detail_network {
            get {
                return ResourceManager.GetString("overall_top_n_virus_bar_detail_network", resourceCulture);
            }
        }
        
        /// <summary>
        /// detected_by appears in this family and in the pie family. The dcs family's table has no
        /// such caption key.
        /// </summary>
        internal static string overall_top_n_virus_bar_detail_table_column_detected_by {
            get {
                return ResourceManager.GetString("overall_top_n_virus_bar_detail_table_column_detected_by", resourceCulture);
            }
        }
        
        /// <summary>
        /// The dcs and virus bar families both use number_of_infections for this column. The pie
        /// and all_entities families use number_of_dections. The four are distinct keys and each
        /// needs its own entry for every culture in use.
        /// </summary>
        internal static string overall_top_n_virus_bar_detail_table_column_number_of_infections {
            get {
                return ResourceManager.GetString("overall_top_n_virus_bar_detail_table_column_number_of_infections", resourceCulture);
            }
        }
        
        internal static string overall_top_n_virus_bar_detail_table_column_virus_name {
            get {
                return ResourceManager.GetString("overall_top_n_virus_bar_detail_table_column_virus_name", resourceCulture);
            }
        }
        
        /// <summary>
        /// The virus bar family has no lowercase title key. Title is its only title lookup.
        /// </summary>
        internal static string overall_top_n_virus_bar_detail_Title {
            get {
                return ResourceManager.GetString("overall_top_n_virus_bar_detail_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// unknown exists in the spyware, virus bar and pie families as three separate keys.
        /// </summary>
        internal static string overall_top_n_virus_bar_detail_unknown {
            get {
                return ResourceManager.GetString("overall_top_n_virus_bar_detail_unknown", resourceCulture);
            }
        }
        
        /// <summary>
        /// The change_over family has eleven keys, with the suffixes 0, 1, 2, 3, 4, 5, 6, 7, 14, 30
        /// and 31. They are laid out in text order of the name, so change_over14 sits between
        /// change_over1 and change_over2, and change_over30 and change_over31 come before
        /// change_over4. No getter here builds a key, so a caller choosing one by number must map
        /// it to the exact property.
        /// </summary>
        internal static string overall_users_and_endpoints_change_over0 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_change_over0", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_change_over1 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_change_over1", resourceCulture);
            }
        }
        
        /// <summary>
        /// These properties have no key for the suffixes 8 through 13, 15 through 29, or above 31.
        /// A number outside the eleven listed has no matching getter.
        /// </summary>
        internal static string overall_users_and_endpoints_change_over14 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_change_over14", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_change_over2 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_change_over2", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_change_over3 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_change_over3", resourceCulture);
            }
        }
        
        /// <summary>
        /// change_over30 and change_over31 are separate keys with separate entries, not one value
        /// reached two ways. Editing one leaves the other untouched.
        /// </summary>
        internal static string overall_users_and_endpoints_change_over30 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_change_over30", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_change_over31 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_change_over31", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_change_over4 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_change_over4", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_change_over5 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_change_over5", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_change_over6 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_change_over6", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_change_over7 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_change_over7", resourceCulture);
            }
        }
        
        /// <summary>
        /// compare_to carries the same eleven suffixes as change_over, so every change_over key has
        /// a compare_to key with the same number. The two families are still independent entries,
        /// and both must be present for the culture in use.
        /// </summary>
        internal static string overall_users_and_endpoints_compare_to0 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_compare_to0", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_compare_to1 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_compare_to1", resourceCulture);
            }
        }
        
        /// <summary>
        /// As in change_over, compare_to14 is ordered by text rather than by number. It sits
        /// between compare_to1 and compare_to2, so the order of these properties is not a numeric
        /// sequence.
        /// </summary>
        internal static string overall_users_and_endpoints_compare_to14 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_compare_to14", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_compare_to2 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_compare_to2", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_compare_to3 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_compare_to3", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_compare_to30 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_compare_to30", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_compare_to31 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_compare_to31", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_compare_to4 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_compare_to4", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_compare_to5 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_compare_to5", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_compare_to6 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_compare_to6", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_compare_to7 {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_compare_to7", resourceCulture);
            }
        }
        
        /// <summary>
        /// important_affected and other_affected each come with an endpoints key and a users key,
        /// four lookups in all. They are independent of the managed, unmanaged and total keys
        /// around them.
        /// </summary>
        internal static string overall_users_and_endpoints_important_affected_endpints {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_important_affected_endpints", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_important_affected_users {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_important_affected_users", resourceCulture);
            }
        }
        
        /// <summary>
        /// managed_endpoints and unmanaged_endpoints are not next to each other. Members follow
        /// name order ignoring case, which places other_affected, title and the totals between
        /// them.
        /// </summary>
        internal static string overall_users_and_endpoints_managed_endpoints {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_managed_endpoints", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_other_affected_endpoints {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_other_affected_endpoints", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_other_affected_users {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_other_affected_users", resourceCulture);
            }
        }
        
        /// <summary>
        /// The users and endpoints family uses lowercase title, and it has no ND or no-data key
        /// among its properties.
        /// </summary>
        internal static string overall_users_and_endpoints_title {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_title", resourceCulture);
            }
        }
        
        /// <summary>
        /// total_endpoints and total_users are plain lookups. No count or sum is computed here, and
        /// any numbers in the text come from the resource as stored.
        /// </summary>
        internal static string overall_users_and_endpoints_total_endpoints {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_total_endpoints", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_total_users {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_total_users", resourceCulture);
            }
        }
        
        internal static string overall_users_and_endpoints_unmanaged_endpoints {
            get {
                return ResourceManager.GetString("overall_users_and_endpoints_unmanaged_endpoints", resourceCulture);
            }
        }
        
        /// <summary>
        /// The all_entities family has six keys: ND, three table column captions, table_header and
        /// Title.
        /// </summary>
        internal static string overall_virus_all_entities_ND {
            get {
                return ResourceManager.GetString("overall_virus_all_entities_ND", resourceCulture);
            }
        }
        
        internal static string overall_virus_all_entities_table_column_entity_name {
            get {
                return ResourceManager.GetString("overall_virus_all_entities_table_column_entity_name", resourceCulture);
            }
        }
        
        internal static string overall_virus_all_entities_table_column_number_of_dections {
            get {
                return ResourceManager.GetString("overall_virus_all_entities_table_column_number_of_dections", resourceCulture);
            }
        }
        
        /// <summary>
        /// product is a column caption only in this family. VirusInfectionByTypeAndProductType and
        /// VirusNameVsInfections_10 have their own product keys, which are separate entries.
        /// </summary>
        internal static string overall_virus_all_entities_table_column_product {
            get {
                return ResourceManager.GetString("overall_virus_all_entities_table_column_product", resourceCulture);
            }
        }
        
        internal static string overall_virus_all_entities_table_header {
            get {
                return ResourceManager.GetString("overall_virus_all_entities_table_header", resourceCulture);
            }
        }
        
        internal static string overall_virus_all_entities_Title {
            get {
                return ResourceManager.GetString("overall_virus_all_entities_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The pie family has the same date and location keys as the virus bar family. It drops
        /// that family's chart axis titles and virus_name column, and adds table_header and total,
        /// fifteen keys in all.
        /// </summary>
        internal static string overall_virus_pie_detail_date_format {
            get {
                return ResourceManager.GetString("overall_virus_pie_detail_date_format", resourceCulture);
            }
        }
        
        internal static string overall_virus_pie_detail_date_range {
            get {
                return ResourceManager.GetString("overall_virus_pie_detail_date_range", resourceCulture);
            }
        }
        
        internal static string overall_virus_pie_detail_desktop {
            get {
                return ResourceManager.GetString("overall_virus_pie_detail_desktop", resourceCulture);
            }
        }
        
        internal static string overall_virus_pie_detail_fileserver {
            get {
                return ResourceManager.GetString("overall_virus_pie_detail_fileserver", resourceCulture);
            }
        }
        
        internal static string overall_virus_pie_detail_gateway {
            get {
                return ResourceManager.GetString("overall_virus_pie_detail_gateway", resourceCulture);
            }
        }
        
        internal static string overall_virus_pie_detail_header {
            get {
                return ResourceManager.GetString("overall_virus_pie_detail_header", resourceCulture);
            }
        }
        
        internal static string overall_virus_pie_detail_mailserver {
            get {
                return ResourceManager.GetString("overall_virus_pie_detail_mailserver", resourceCulture);
            }
        }
        
        /// <summary>
        /// ND in the pie family is a separate entry from ND in the dcs, virus bar, all_entities,
        /// spam, Top10SecurityViolation and VirusEntryPointAnalysis_10 families.
        /// </summary>
        internal static string overall_virus_pie_detail_ND {
            get {
                return ResourceManager.GetString("overall_virus_pie_detail_ND", resourceCulture);
            }
        }
        
        internal static string overall_virus_pie_detail_network {
            get {
                return ResourceManager.GetString("overall_virus_pie_detail_network", resourceCulture);
            }
        }
        
        internal static string overall_virus_pie_detail_table_column_detected_by {
            get {
                return ResourceManager.GetString("overall_virus_pie_detail_table_column_detected_by", resourceCulture);
            }
        }
        
        /// <summary>
        /// The pie family's count column uses number_of_dections, unlike the virus bar family's
        /// number_of_infections. Code moving between the two charts must switch the property as
        /// well.
        /// </summary>
        internal static string overall_virus_pie_detail_table_column_number_of_dections {
            get {
                return ResourceManager.GetString("overall_virus_pie_detail_table_column_number_of_dections", resourceCulture);
            }
        }
        
        internal static string overall_virus_pie_detail_table_header {
            get {
                return ResourceManager.GetString("overall_virus_pie_detail_table_header", resourceCulture);
            }
        }
        
        internal static string overall_virus_pie_detail_Title {
            get {
                return ResourceManager.GetString("overall_virus_pie_detail_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// total here is a separate key from VirusInfectionByTypeAndProductType_total and
        /// VirusNameVsInfections_10_total. Changing one wording leaves the others as they were.
        /// </summary>
        internal static string overall_virus_pie_detail_total {
            get {
                return ResourceManager.GetString("overall_virus_pie_detail_total", resourceCulture);
            }
        }
        
        internal static string overall_virus_pie_detail_unknown {
            get {
                return ResourceManager.GetString("overall_virus_pie_detail_unknown", resourceCulture);
            }
        }
        
        /// <summary>
        /// SpamSumForDomains and SpamSumForRecipients hold the same nine suffixes, DateFormat
        /// through Title. A key in one family can be found in the other by swapping the prefix, but
        /// their values are stored separately.
        /// </summary>
        internal static string SpamSumForDomains_DateFormat {
            get {
                return ResourceManager.GetString("SpamSumForDomains_DateFormat", resourceCulture);
            }
        }
        
        /// <summary>
        /// GenOn appears in the spam, Top10SecurityViolation and VirusEntryPointAnalysis_10
        /// families. The two virus infection families and the web family use generation_time
        /// instead.
        /// </summary>
        internal static string SpamSumForDomains_GenOn {
            get {
                return ResourceManager.GetString("SpamSumForDomains_GenOn", resourceCulture);
            }
        }
        
        /// <summary>
        /// IssBy is found in the same three prefixed families as GenOn. The two virus infection
        /// families use issued_by, and the web family has neither.
        /// </summary>
        internal static string SpamSumForDomains_IssBy {
            get {
                return ResourceManager.GetString("SpamSumForDomains_IssBy", resourceCulture);
            }
        }
        
        internal static string SpamSumForDomains_ND {
            get {
                return ResourceManager.GetString("SpamSumForDomains_ND", resourceCulture);
            }
        }
        
        /// <summary>
        /// SFN and T10D appear only in the two spam families. No other family in this class has a
        /// key with these endings.
        /// </summary>
        internal static string SpamSumForDomains_SFN {
            get {
                return ResourceManager.GetString("SpamSumForDomains_SFN", resourceCulture);
            }
        }
        
        internal static string SpamSumForDomains_T10D {
            get {
                return ResourceManager.GetString("SpamSumForDomains_T10D", resourceCulture);
            }
        }
        
        internal static string SpamSumForDomains_Text_Date_Range {
            get {
                return ResourceManager.GetString("SpamSumForDomains_Text_Date_Range", resourceCulture);
            }
        }
        
        /// <summary>
        /// DateFormat and TimeFormat are separate keys here. Each can be changed for a culture
        /// without touching the other.
        /// </summary>
        internal static string SpamSumForDomains_TimeFormat {
            get {
                return ResourceManager.GetString("SpamSumForDomains_TimeFormat", resourceCulture);
            }
        }
        
        internal static string SpamSumForDomains_Title {
            get {
                return ResourceManager.GetString("SpamSumForDomains_Title", resourceCulture);
            }
        }
        
        internal static string SpamSumForRecipients_DateFormat {
            get {
                return ResourceManager.GetString("SpamSumForRecipients_DateFormat", resourceCulture);
            }
        }
        
        internal static string SpamSumForRecipients_GenOn {
            get {
                return ResourceManager.GetString("SpamSumForRecipients_GenOn", resourceCulture);
            }
        }
        
        internal static string SpamSumForRecipients_IssBy {
            get {
                return ResourceManager.GetString("SpamSumForRecipients_IssBy", resourceCulture);
            }
        }
        
        internal static string SpamSumForRecipients_ND {
            get {
                return ResourceManager.GetString("SpamSumForRecipients_ND", resourceCulture);
            }
        }
        
        internal static string SpamSumForRecipients_SFN {
            get {
                return ResourceManager.GetString("SpamSumForRecipients_SFN", resourceCulture);
            }
        }
        
        internal static string SpamSumForRecipients_T10D {
            get {
                return ResourceManager.GetString("SpamSumForRecipients_T10D", resourceCulture);
            }
        }
        
        internal static string SpamSumForRecipients_Text_Date_Range {
            get {
                return ResourceManager.GetString("SpamSumForRecipients_Text_Date_Range", resourceCulture);
            }
        }
        
        internal static string SpamSumForRecipients_TimeFormat {
            get {
                return ResourceManager.GetString("SpamSumForRecipients_TimeFormat", resourceCulture);
            }
        }
        
        internal static string SpamSumForRecipients_Title {
            get {
                return ResourceManager.GetString("SpamSumForRecipients_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// String1 uses the same lookup as every other property, but its key has no family prefix.
        /// Nothing in this class ties it to any of the report families around it.
        /// </summary>
        internal static string String1 {
            get {
                return ResourceManager.GetString("String1", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Top10SecurityViolation family holds twelve keys. Compared with the spam families it
        /// adds ChartTitle, FiltName, GT, NumInfec and PolName, and has no SFN or T10D key.
        /// </summary>
        internal static string Top10SecurityViolation_ChartTitle {
            get {
                return ResourceManager.GetString("Top10SecurityViolation_ChartTitle", resourceCulture);
            }
        }
        
        internal static string Top10SecurityViolation_DateFormat {
            get {
                return ResourceManager.GetString("Top10SecurityViolation_DateFormat", resourceCulture);
            }
        }
        
        internal static string Top10SecurityViolation_FiltName {
            get {
                return ResourceManager.GetString("Top10SecurityViolation_FiltName", resourceCulture);
            }
        }
        
        internal static string Top10SecurityViolation_GenOn {
            get {
                return ResourceManager.GetString("Top10SecurityViolation_GenOn", resourceCulture);
            }
        }
        
        /// <summary>
        /// GT appears only here and in the VirusEntryPointAnalysis_10 family. The two are separate
        /// keys.
        /// </summary>
        internal static string Top10SecurityViolation_GT {
            get {
                return ResourceManager.GetString("Top10SecurityViolation_GT", resourceCulture);
            }
        }
        
        internal static string Top10SecurityViolation_IssBy {
            get {
                return ResourceManager.GetString("Top10SecurityViolation_IssBy", resourceCulture);
            }
        }
        
        internal static string Top10SecurityViolation_ND {
            get {
                return ResourceManager.GetString("Top10SecurityViolation_ND", resourceCulture);
            }
        }
        
        /// <summary>
        /// NumInfec is unique to this family. The virus infection families use NOI, and the chart
        /// families use their own number_of column keys.
        /// </summary>
        internal static string Top10SecurityViolation_NumInfec {
            get {
                return ResourceManager.GetString("Top10SecurityViolation_NumInfec", resourceCulture);
            }
        }
        
        internal static string Top10SecurityViolation_PolName {
            get {
                return ResourceManager.GetString("Top10SecurityViolation_PolName", resourceCulture);
            }
        }
        
        internal static string Top10SecurityViolation_Text_Date_Range {
            get {
                return ResourceManager.GetString("Top10SecurityViolation_Text_Date_Range", resourceCulture);
            }
        }
        
        internal static string Top10SecurityViolation_TimeFormat {
            get {
                return ResourceManager.GetString("Top10SecurityViolation_TimeFormat", resourceCulture);
            }
        }
        
        internal static string Top10SecurityViolation_Title {
            get {
                return ResourceManager.GetString("Top10SecurityViolation_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The VirusEntryPointAnalysis_10 family holds fourteen keys. By suffix it shares
        /// DateFormat, GenOn, GT, IssBy, ND, Text_Date_Range, TimeFormat and Title with
        /// Top10SecurityViolation, and it adds chart_title, chart_x_axis, EN, NDV, Pr and VN.
        /// </summary>
        internal static string VirusEntryPointAnalysis_10_chart_title {
            get {
                return ResourceManager.GetString("VirusEntryPointAnalysis_10_chart_title", resourceCulture);
            }
        }
        
        /// <summary>
        /// This family has an x axis key but no y axis key. VirusNameVsInfections_10 has both
        /// chart_x_axis and chart_y_axis.
        /// </summary>
        internal static string VirusEntryPointAnalysis_10_chart_x_axis {
            get {
                return ResourceManager.GetString("VirusEntryPointAnalysis_10_chart_x_axis", resourceCulture);
            }
        }
        
        internal static string VirusEntryPointAnalysis_10_DateFormat {
            get {
                return ResourceManager.GetString("VirusEntryPointAnalysis_10_DateFormat", resourceCulture);
            }
        }
        
        internal static string VirusEntryPointAnalysis_10_EN {
            get {
                return ResourceManager.GetString("VirusEntryPointAnalysis_10_EN", resourceCulture);
            }
        }
        
        internal static string VirusEntryPointAnalysis_10_GenOn {
            get {
                return ResourceManager.GetString("VirusEntryPointAnalysis_10_GenOn", resourceCulture);
            }
        }
        
        internal static string VirusEntryPointAnalysis_10_GT {
            get {
                return ResourceManager.GetString("VirusEntryPointAnalysis_10_GT", resourceCulture);
            }
        }
        
        internal static string VirusEntryPointAnalysis_10_IssBy {
            get {
                return ResourceManager.GetString("VirusEntryPointAnalysis_10_IssBy", resourceCulture);
            }
        }
        
        internal static string VirusEntryPointAnalysis_10_ND {
            get {
                return ResourceManager.GetString("VirusEntryPointAnalysis_10_ND", resourceCulture);
            }
        }
        
        /// <summary>
        /// ND and NDV are distinct keys in this family. Neither is derived from the other, so each
        /// needs its own entry.
        /// </summary>
        internal static string VirusEntryPointAnalysis_10_NDV {
            get {
                return ResourceManager.GetString("VirusEntryPointAnalysis_10_NDV", resourceCulture);
            }
        }
        
        internal static string VirusEntryPointAnalysis_10_Pr {
            get {
                return ResourceManager.GetString("VirusEntryPointAnalysis_10_Pr", resourceCulture);
            }
        }
        
        internal static string VirusEntryPointAnalysis_10_Text_Date_Range {
            get {
                return ResourceManager.GetString("VirusEntryPointAnalysis_10_Text_Date_Range", resourceCulture);
            }
        }
        
        internal static string VirusEntryPointAnalysis_10_TimeFormat {
            get {
                return ResourceManager.GetString("VirusEntryPointAnalysis_10_TimeFormat", resourceCulture);
            }
        }
        
        internal static string VirusEntryPointAnalysis_10_Title {
            get {
                return ResourceManager.GetString("VirusEntryPointAnalysis_10_Title", resourceCulture);
            }
        }
        
        internal static string VirusEntryPointAnalysis_10_VN {
            get {
                return ResourceManager.GetString("VirusEntryPointAnalysis_10_VN", resourceCulture);
            }
        }
        
        /// <summary>
        /// VirusInfectionByTypeAndProductType holds twenty keys, the most of any family here, and
        /// its suffixes mix styles. DateFormat and TimeFormat are Pascal case, daterange and
        /// grand_total are lower case with or without an underscore, and NOI and VIC are in
        /// capitals. Each literal is used as written, so a key cannot be predicted from another
        /// family's spelling.
        /// </summary>
        internal static string VirusInfectionByTypeAndProductType_channel {
            get {
                return ResourceManager.GetString("VirusInfectionByTypeAndProductType_channel", resourceCulture);
            }
        }
        
        internal static string VirusInfectionByTypeAndProductType_DateFormat {
            get {
                return ResourceManager.GetString("VirusInfectionByTypeAndProductType_DateFormat", resourceCulture);
            }
        }
        
        internal static string VirusInfectionByTypeAndProductType_daterange {
            get {
                return ResourceManager.GetString("VirusInfectionByTypeAndProductType_daterange", resourceCulture);
            }
        }
        
        /// <summary>
        /// Email, FileSharedFolder, HttpFtp and NetworkPackets, and the SecurityIncident,
        /// SystemClean and UnknownType keys further down, appear only in this family.
        /// </summary>
        internal static string VirusInfectionByTypeAndProductType_Email {
            get {
                return ResourceManager.GetString("VirusInfectionByTypeAndProductType_Email", resourceCulture);
            }
        }
        
        internal static string VirusInfectionByTypeAndProductType_FileSharedFolder {
            get {
                return ResourceManager.GetString("VirusInfectionByTypeAndProductType_FileSharedFolder", resourceCulture);
            }
        }
        
        internal static string VirusInfectionByTypeAndProductType_generation_time {
            get {
                return ResourceManager.GetString("VirusInfectionByTypeAndProductType_generation_time", resourceCulture);
            }
        }
        
        /// <summary>
        /// grand_total keeps an underscore here, while VirusNameVsInfections_10 writes grandtotal.
        /// A key copied between the two families must follow the target family's spelling.
        /// </summary>
        internal static string VirusInfectionByTypeAndProductType_grand_total {
            get {
                return ResourceManager.GetString("VirusInfectionByTypeAndProductType_grand_total", resourceCulture);
            }
        }
        
        internal static string VirusInfectionByTypeAndProductType_HttpFtp {
            get {
                return ResourceManager.GetString("VirusInfectionByTypeAndProductType_HttpFtp", resourceCulture);
            }
        }
        
        internal static string VirusInfectionByTypeAndProductType_issued_by {
            get {
                return ResourceManager.GetString("VirusInfectionByTypeAndProductType_issued_by", resourceCulture);
            }
        }
        
        internal static string VirusInfectionByTypeAndProductType_NetworkPackets {
            get {
                return ResourceManager.GetString("VirusInfectionByTypeAndProductType_NetworkPackets", resourceCulture);
            }
        }
        
        internal static string VirusInfectionByTypeAndProductType_no_data {
            get {
                return ResourceManager.GetString("VirusInfectionByTypeAndProductType_no_data", resourceCulture);
            }
        }
        
        /// <summary>
        /// NOI is shared by suffix with VirusNameVsInfections_10, but the two are separate entries
        /// looked up under different full keys.
        /// </summary>
        internal static string VirusInfectionByTypeAndProductType_NOI {
            get {
                return ResourceManager.GetString("VirusInfectionByTypeAndProductType_NOI", resourceCulture);
            }
        }
        
        internal static string VirusInfectionByTypeAndProductType_product {
            get {
                return ResourceManager.GetString("VirusInfectionByTypeAndProductType_product", resourceCulture);
            }
        }
        
        internal static string VirusInfectionByTypeAndProductType_SecurityIncident {
            get {
                return ResourceManager.GetString("VirusInfectionByTypeAndProductType_SecurityIncident", resourceCulture);
            }
        }
        
        internal static string VirusInfectionByTypeAndProductType_SystemClean {
            get {
                return ResourceManager.GetString("VirusInfectionByTypeAndProductType_SystemClean", resourceCulture);
            }
        }
        
        internal static string VirusInfectionByTypeAndProductType_TimeFormat {
            get {
                return ResourceManager.GetString("VirusInfectionByTypeAndProductType_TimeFormat", resourceCulture);
            }
        }
        
        internal static string VirusInfectionByTypeAndProductType_title {
            get {
                return ResourceManager.GetString("VirusInfectionByTypeAndProductType_title", resourceCulture);
            }
        }
        
        internal static string VirusInfectionByTypeAndProductType_total {
            get {
                return ResourceManager.GetString("VirusInfectionByTypeAndProductType_total", resourceCulture);
            }
        }
        
        internal static string VirusInfectionByTypeAndProductType_UnknownType {
            get {
                return ResourceManager.GetString("VirusInfectionByTypeAndProductType_UnknownType", resourceCulture);
            }
        }
        
        /// <summary>
        /// VIC appears only in this family among these properties.
        /// </summary>
        internal static string VirusInfectionByTypeAndProductType_VIC {
            get {
                return ResourceManager.GetString("VirusInfectionByTypeAndProductType_VIC", resourceCulture);
            }
        }
        
        /// <summary>
        /// VirusNameVsInfections_10 holds sixteen keys. By suffix it shares channel, DateFormat,
        /// daterange, generation_time, issued_by, no_data, NOI, product, TimeFormat, title and
        /// total with VirusInfectionByTypeAndProductType. It adds chart_title, chart_x_axis,
        /// chart_y_axis, grandtotal and virusname.
        /// </summary>
        internal static string VirusNameVsInfections_10_channel {
            get {
                return ResourceManager.GetString("VirusNameVsInfections_10_channel", resourceCulture);
            }
        }
        
        internal static string VirusNameVsInfections_10_chart_title {
            get {
                return ResourceManager.GetString("VirusNameVsInfections_10_chart_title", resourceCulture);
            }
        }
        
        internal static string VirusNameVsInfections_10_chart_x_axis {
            get {
                return ResourceManager.GetString("VirusNameVsInfections_10_chart_x_axis", resourceCulture);
            }
        }
        
        internal static string VirusNameVsInfections_10_chart_y_axis {
            get {
                return ResourceManager.GetString("VirusNameVsInfections_10_chart_y_axis", resourceCulture);
            }
        }
        
        internal static string VirusNameVsInfections_10_DateFormat {
            get {
                return ResourceManager.GetString("VirusNameVsInfections_10_DateFormat", resourceCulture);
            }
        }
        
        internal static string VirusNameVsInfections_10_daterange {
            get {
                return ResourceManager.GetString("VirusNameVsInfections_10_daterange", resourceCulture);
            }
        }
        
        internal static string VirusNameVsInfections_10_generation_time {
            get {
                return ResourceManager.GetString("VirusNameVsInfections_10_generation_time", resourceCulture);
            }
        }
        
        internal static string VirusNameVsInfections_10_grandtotal {
            get {
                return ResourceManager.GetString("VirusNameVsInfections_10_grandtotal", resourceCulture);
            }
        }
        
        internal static string VirusNameVsInfections_10_issued_by {
            get {
                return ResourceManager.GetString("VirusNameVsInfections_10_issued_by", resourceCulture);
            }
        }
        
        internal static string VirusNameVsInfections_10_no_data {
            get {
                return ResourceManager.GetString("VirusNameVsInfections_10_no_data", resourceCulture);
            }
        }
        
        internal static string VirusNameVsInfections_10_NOI {
            get {
                return ResourceManager.GetString("VirusNameVsInfections_10_NOI", resourceCulture);
            }
        }
        
        internal static string VirusNameVsInfections_10_product {
            get {
                return ResourceManager.GetString("VirusNameVsInfections_10_product", resourceCulture);
            }
        }
        
        internal static string VirusNameVsInfections_10_TimeFormat {
            get {
                return ResourceManager.GetString("VirusNameVsInfections_10_TimeFormat", resourceCulture);
            }
        }
        
        internal static string VirusNameVsInfections_10_title {
            get {
                return ResourceManager.GetString("VirusNameVsInfections_10_title", resourceCulture);
            }
        }
        
        internal static string VirusNameVsInfections_10_total {
            get {
                return ResourceManager.GetString("VirusNameVsInfections_10_total", resourceCulture);
            }
        }
        
        /// <summary>
        /// virusname is written as one word here, whereas the dcs and virus bar families use
        /// table_column_virus_name. They are unrelated keys.
        /// </summary>
        internal static string VirusNameVsInfections_10_virusname {
            get {
                return ResourceManager.GetString("VirusNameVsInfections_10_virusname", resourceCulture);
            }
        }
        
        /// <summary>
        /// The web family has six keys: br, bt, DateFormat, daterange, FileName and
        /// generation_time. It has no title or no-data key among these properties.
        /// </summary>
        internal static string WebSecurityLogAnalysisTop10_br {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_br", resourceCulture);
            }
        }
        
        internal static string WebSecurityLogAnalysisTop10_bt {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_bt", resourceCulture);
            }
        }
        
        internal static string WebSecurityLogAnalysisTop10_DateFormat {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_DateFormat", resourceCulture);
            }
        }
        
        internal static string WebSecurityLogAnalysisTop10_daterange {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_daterange", resourceCulture);
            }
        }
        
        /// <summary>
        /// FileName here and FiltName in Top10SecurityViolation differ by one letter but are
        /// separate keys. A lookup under one never returns the other's text.
        /// </summary>
        internal static string WebSecurityLogAnalysisTop10_FileName {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_FileName", resourceCulture);
            }
        }
        
        /// <summary>
        /// generation_time is also a suffix in the two virus families above. The three are separate
        /// keys, so a wording change for one report leaves the others as they were.
        /// </summary>
        internal static string WebSecurityLogAnalysisTop10_generation_time {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_generation_time", resourceCulture);
            }
        }
    }
}
