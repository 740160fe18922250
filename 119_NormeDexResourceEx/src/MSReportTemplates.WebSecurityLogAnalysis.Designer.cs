namespace NormeDex.ResourceEx {
    internal partial class MSReportTemplates {

        internal static string WebSecurityLogAnalysisTop10_grandtotal {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_grandtotal", resourceCulture);
            }
        }
        
        internal static string WebSecurityLogAnalysisTop10_issued_by {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_issued_by", resourceCulture);
            }
        }
        
        internal static string WebSecurityLogAnalysisTop10_JavaVBS {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_JavaVBS", resourceCulture);
            }
        }
        
        internal static string WebSecurityLogAnalysisTop10_no_data {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_no_data", resourceCulture);
            }
        }
        
        internal static string WebSecurityLogAnalysisTop10_NOI {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_NOI", resourceCulture);
            }
        }
        
        internal static string WebSecurityLogAnalysisTop10_ServerDefined {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_ServerDefined", resourceCulture);
            }
        }
        
        internal static string WebSecurityLogAnalysisTop10_TimeFormat {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_TimeFormat", resourceCulture);
            }
        }
        
        internal static string WebSecurityLogAnalysisTop10_title {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_title", resourceCulture);
            }
        }
        
        internal static string WebSecurityLogAnalysisTop10_total {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_total", resourceCulture);
            }
        }
        
        internal static string WebSecurityLogAnalysisTop10_TrueFileType {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_TrueFileType", resourceCulture);
            }
        }
        
        internal static string WebSecurityLogAnalysisTop10_unknown {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_unknown", resourceCulture);
            }
        }
        
        internal static string WebSecurityLogAnalysisTop10_URLPattern {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_URLPattern", resourceCulture);
            }
        }
        
        internal static string WebSecurityLogAnalysisTop10_UserDefine {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_UserDefine", resourceCulture);
            }
        }
        
        internal static string WebSecurityLogAnalysisTop10_WebMailSite {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_WebMailSite", resourceCulture);
            }
        }
        
        internal static string WebSecurityLogAnalysisTop10_WebPolicy {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_WebPolicy", resourceCulture);
            }
        }
        
        internal static string WebSecurityLogAnalysisTop10_WebServer {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_WebServer", resourceCulture);
            }
        }
        
        internal static string WebSecurityLogAnalysisTop10_wsv {
            get {
                return ResourceManager.GetString("WebSecurityLogAnalysisTop10_wsv", resourceCulture);
            }
        }
    }
}
