/*
 * Converts numeric template versions, output formats and instance statuses into display labels or
 * enum names for the report tables. Versions CM30 and CM25 read format codes through
 * OldOutputFormat, and every other version reads them through OutputFormat. Unrecognised values
 * fall back to a resource label rather than throwing.
 */
using System;

using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    /// <summary>
    /// The custom report tables' utility class.
    /// </summary>
    public class ReportTableUtility
    {
        /// <summary>
        /// Inverse of the HistoryTableProvider.Version setter for the three known versions; any
        /// other number gives the Unknown label.
        /// </summary>
        public static string GetUIVersionString(int version)
        {
            string tmp = string.Empty;
            switch (version)
            {
                case (int)TemplateVersion.CM25: tmp = "2.5"; 
                    break;  
                case (int)TemplateVersion.CM30: tmp = "3.0"; 
                    break;
                case (int)TemplateVersion.CM50: tmp = "5.0";
                    break;
                default: tmp = TableResource.TableHeader_Unknown; 
                    break;
            }
            return tmp;
        }

        public static string GetOutputFormatKey(int version, int format)
        {
            if (version != (int)TemplateVersion.CM30 &&
                version != (int)TemplateVersion.CM25)
            {
                return Enum.GetName(typeof(OutputFormat), format);
            }
            return Enum.GetName(typeof(OldOutputFormat), format);
        }

        /// <summary>
        /// Any version outside CM30 and CM25, unknown ones included, is read with the current
        /// format codes. A code with no matching case gives the Unknown label.
        /// </summary>
        public static string GetUIFormatString(int version, int format)
        {
            string strResult = string.Empty;

            if (version != (int)TemplateVersion.CM30 &&
                version != (int)TemplateVersion.CM25)
            {
                switch (format)
                {
                    case (int)OutputFormat.PDF: strResult = TableResource.TableHeader_Format1;
                        break;
                    case (int)OutputFormat.CSV: strResult = TableResource.TableHeader_Format2;
                        break;
                    case (int)OutputFormat.XML: strResult = TableResource.TableHeader_Format3;
                        break;
                    case (int)OutputFormat.HTML: strResult = TableResource.TableHeader_Format4;
                        break;
                    case (int)OutputFormat.XLS: strResult = TableResource.TableHeader_Format8;
                        break;
                    case (int)OutputFormat.DOC: strResult = TableResource.TableHeader_Format9;
                        break;
                    case (int)OutputFormat.Email_PDF: strResult = TableResource.TableHeader_Format10;
                        break;
                    case (int)OutputFormat.Email_CSV: strResult = TableResource.TableHeader_Format11;
                        break;
                    default: strResult = TableResource.TableHeader_Unknown;
                        break;
                }
            }
            else
            {
                switch (format)
                {
                    case (int)OldOutputFormat.PDF: strResult = TableResource.TableHeader_Format6;
                        break;
                    case (int)OldOutputFormat.HTML: strResult = TableResource.TableHeader_Format5;
                        break;
                    case (int)OldOutputFormat.XLS: strResult = TableResource.TableHeader_Format1;
                        break;
                    case (int)OldOutputFormat.XPT: strResult = TableResource.TableHeader_Format7;
                        break;
                    case (int)OldOutputFormat.Worry_Free_9_Advanced: strResult = TableResource.TableHeader_Format12;
                        break;
                    case (int)OldOutputFormat.Outbreak_Prevention_Services: strResult = TableResource.TableHeader_Format13;
                        break;
                    default: strResult = TableResource.TableHeader_Unknown;
                        break;
                }
            }
            return strResult;
        }

        /// <summary>
        /// Complete maps to the View label, which HistoryTableProvider shows as the link text.
        /// Unknown codes, including the -1 used for a missing status, give NA.
        /// </summary>
        public static string GetUIStatusString(int status)
        {
            string output = string.Empty;
            switch (status)
            {
                case (int)InstanceStatus.Submitted: output = TableResource.TableHeader_Submitted; 
                    break;
                case (int)InstanceStatus.Accepted: output = TableResource.TableHeader_Accepted;
                    break;
                case (int)InstanceStatus.InProgress: output = TableResource.TableHeader_Inprogress;
                    break;
                case (int)InstanceStatus.Complete: output = TableResource.TableHeader_View;
                    break;
                case (int)InstanceStatus.Failure: output = TableResource.TableHeader_Unsuccess;
                    break;
                default: output = TableResource.TableHeader_NA;
                    break;
            }
            return output;
        }
    }
}
