/*
 * Post-processes a GET response that carries a file in Base64. The file is decoded as UTF-8 text
 * and then, depending on the request's file type, either converted through the scan file helper or
 * copied as is into Data.Data.FilteredContent of the response. Non-GET requests pass through
 * untouched. The request must carry Payload.httpApiMethod, and for GET also Payload.fileType, and
 * the response must carry Data.Data.FileContentBase64; otherwise a BaseApiError is thrown.
 */
using System;
using System.Linq;
using System.Text;
using Core.Common.CommonDefinition.Log;
using log4net;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpPostCmdHandler.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Helper.File;
using Newtonsoft.Json.Linq;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation
{
    /// <summary>
    /// POST Command to CM 
    /// TS_Filtered_Content_By_File_PostCmdHandler
    /// TS_Filtered_Content_By_Object_PostCmdHandler
    /// TS_Filtered_Content_By_Entity_PostCmdHandler
    /// TS_Filtered_Content_By_DateTime_PostCmdHandler
    /// </summary>
    public class TsFilteredContentPostCmdHandler : IPostCmdHandler
    {
        private readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private PostCmdHandlerHelper m_helper = new PostCmdHandlerHelper();
        /// <summary>
        /// These hold the request and response of the current Process call and are overwritten on
        /// each call.
        /// </summary>
        private JObject requestObj;

        private JObject responseObj;

        private AScanFileHelper m_scanFileHelper = CommandUtilFactory.CreateScanFileHelper();

        public ParmDictionary Process(ParmDictionary parms)
        {
            this.m_log.Debug(">>");

            ParmDictionary retVal = new ParmDictionary();
            requestObj = parms.GetJObject("Request");
            responseObj = parms.GetJObject("Response");
            JToken apiMethodToken;
            if (!m_helper.GetJsonToken("Payload.httpApiMethod", requestObj, out apiMethodToken))
            {
                throw new BaseApiError(CMEFErrorCode.ParseHTTPMethodFailed, "Parse HTTP method failed.");
            }
            // The method is upper-cased before the comparison, so "get" and "Get" also count as
            // GET. Any other method returns parms without reading the file type or the content.
            if (apiMethodToken.ToString().ToUpper() != "GET")
            {
                retVal.SetJObject("Response", this.responseObj);
                return parms;
            }

            JToken fileTypeToken;
            if (!m_helper.GetJsonToken("Payload.fileType", requestObj, out fileTypeToken))
            {
                throw new BaseApiError(CMEFErrorCode.ParseHTTPMethodFailed, "Parse fileType failed.");
            }
            // The explicit JToken conversion throws if the value cannot be read as an integer.
            int fileType = (int)fileTypeToken;

            JToken fileContentBase64Token;
            if (m_helper.GetJsonToken("Data.Data.FileContentBase64", responseObj, out fileContentBase64Token))
            {
                // Invalid Base64 makes FromBase64String throw FormatException. The decoded bytes
                // are then read as UTF-8.
                byte[] fileContentByteArray = System.Convert.FromBase64String(fileContentBase64Token.ToString());
                var fileContentString = Encoding.UTF8.GetString(fileContentByteArray);
                string filteredContent;

                // File types not listed in this switch leave the response without FilteredContent,
                // but they are not treated as errors.
                switch ((Core.Common.CommonDefinition.Type.ScanFileType)fileType)
                {
                    case Core.Common.CommonDefinition.Type.ScanFileType.STIX_11: // STIX, STIX1.1 will be convert to json format.
                        filteredContent = m_scanFileHelper.ConvertIoC2JsonByFileType(fileType, fileContentString);
                        m_helper.SetValueToJsonToken("Data.Data.FilteredContent", filteredContent, responseObj);
                        break;
                    // V2 IoC content gets two outputs: FilteredContent comes from the conversion
                    // for type 3, and FlatternContent comes from the conversion for its own type.
                    case Core.Common.CommonDefinition.Type.ScanFileType.V2_IOC:
                        filteredContent = m_scanFileHelper.ConvertIoC2JsonByFileType(3, fileContentString);
                        var flatternContent = m_scanFileHelper.ConvertIoC2JsonByFileType(fileType, fileContentString);
                        m_helper.SetValueToJsonToken("Data.Data.FilteredContent", filteredContent, responseObj);
                        m_helper.SetValueToJsonToken("Data.Data.FlatternContent", flatternContent, responseObj);
                        break;
                    case Core.Common.CommonDefinition.Type.ScanFileType.JSON:
                        m_helper.SetValueToJsonToken("Data.Data.FilteredContent", fileContentString, responseObj);
                        break;
                }
                retVal.SetJObject("Response", this.responseObj);
            }
            else
            {
                throw new BaseApiError(Core.Common.CommonDefinition.Error.CMEFErrorCode.CannotGetContentFromCM, "Cannot get file content from CM.");
            }

            return parms;
        }
    }
}
