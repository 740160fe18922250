namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard {
    /// <summary>
    ///   一個強型別的資源類別，用以尋找當地語系的字串等等。
    /// </summary>
    // 这个类是由 StronglyTypedResourceBuilder
    // 类通过类似于 ResGen 或 Visual Studio for managed resources 的工具自动生成的
    // 若要加入或移除成員，請編輯您的 .ResX 檔，然後重新執行 ResGen
    // (以 /str 作為命令選項)，或重建 VS 專案。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class FactoryResource {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal FactoryResource() {
        }
        /// <summary>
        ///   返回此类使用的快取的 ResourceManager 执行个体。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard.FactoryResource", typeof(FactoryResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        /// <summary>
        ///   使用此强类型资源类，为所有资源查找
        ///   覆盖当前线程的 CurrentUICulture 属性。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        internal static string FileTimePattern {
            get {
                return ResourceManager.GetString("FileTimePattern", resourceCulture);
            }
        }
        internal static string GridHeader_WrapValue {
            get {
                return ResourceManager.GetString("GridHeader_WrapValue", resourceCulture);
            }
        }
        internal static string MailBody_AttachmentError {
            get {
                return ResourceManager.GetString("MailBody_AttachmentError", resourceCulture);
            }
        }
        internal static string MailBody_Forward {
            get {
                return ResourceManager.GetString("MailBody_Forward", resourceCulture);
            }
        }
        internal static string MailBody_NoAttachmentNeeded {
            get {
                return ResourceManager.GetString("MailBody_NoAttachmentNeeded", resourceCulture);
            }
        }
        internal static string MailBody_NoInstanceFound {
            get {
                return ResourceManager.GetString("MailBody_NoInstanceFound", resourceCulture);
            }
        }
        internal static string MailBody_PeriodAllDates {
            get {
                return ResourceManager.GetString("MailBody_PeriodAllDates", resourceCulture);
            }
        }
        internal static string MailBody_PeriodSpecify {
            get {
                return ResourceManager.GetString("MailBody_PeriodSpecify", resourceCulture);
            }
        }
        internal static string MailBody_Regular {
            get {
                return ResourceManager.GetString("MailBody_Regular", resourceCulture);
            }
        }
        internal static string MailBody_ReportInfo {
            get {
                return ResourceManager.GetString("MailBody_ReportInfo", resourceCulture);
            }
        }
        internal static string MailSender_Alias {
            get {
                return ResourceManager.GetString("MailSender_Alias", resourceCulture);
            }
        }
        internal static string MailSubjec_Forward {
            get {
                return ResourceManager.GetString("MailSubjec_Forward", resourceCulture);
            }
        }
        internal static string MailSubjec_Regular {
            get {
                return ResourceManager.GetString("MailSubjec_Regular", resourceCulture);
            }
        }
        internal static string NullData {
            get {
                return ResourceManager.GetString("NullData", resourceCulture);
            }
        }
        internal static string Pivot_GrandTotal {
            get {
                return ResourceManager.GetString("Pivot_GrandTotal", resourceCulture);
            }
        }
        internal static string Pivot_NoData {
            get {
                return ResourceManager.GetString("Pivot_NoData", resourceCulture);
            }
        }
        internal static string Pivot_Total {
            get {
                return ResourceManager.GetString("Pivot_Total", resourceCulture);
            }
        }
        internal static string ReportDatePattern {
            get {
                return ResourceManager.GetString("ReportDatePattern", resourceCulture);
            }
        }
        internal static string ReportDateTimeFullPattern {
            get {
                return ResourceManager.GetString("ReportDateTimeFullPattern", resourceCulture);
            }
        }
        internal static string ReportDateTimePattern {
            get {
                return ResourceManager.GetString("ReportDateTimePattern", resourceCulture);
            }
        }
        internal static string TextReport_CreatedTime {
            get {
                return ResourceManager.GetString("TextReport_CreatedTime", resourceCulture);
            }
        }
        internal static string TextReport_DataPeriod {
            get {
                return ResourceManager.GetString("TextReport_DataPeriod", resourceCulture);
            }
        }
        internal static string TextReport_GeneratedBy {
            get {
                return ResourceManager.GetString("TextReport_GeneratedBy", resourceCulture);
            }
        }
        internal static string TextReport_Issuer {
            get {
                return ResourceManager.GetString("TextReport_Issuer", resourceCulture);
            }
        }
        internal static string TextReport_Others {
            get {
                return ResourceManager.GetString("TextReport_Others", resourceCulture);
            }
        }
        internal static string TextReport_Target_CM_Note {
            get {
                return ResourceManager.GetString("TextReport_Target_CM_Note", resourceCulture);
            }
        }
        internal static string TextReport_TemplateName {
            get {
                return ResourceManager.GetString("TextReport_TemplateName", resourceCulture);
            }
        }
        internal static string TextReport_CALLEDORReport {
            get {
                return ResourceManager.GetString("TextReport_CALLEDORReport", resourceCulture);
            }
        }
        internal static string TextReport_TotalCount {
            get {
                return ResourceManager.GetString("TextReport_TotalCount", resourceCulture);
            }
        }
    }
}
