// Written from its callers (127 SuccessResponseService, 133 RequestHandler): the reply envelope of the
// Core web commands and its error builder, beside SuccessResponseService.
using System;
using System.Collections.Generic;
using System.Net;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Common.CommonDefinition.Error;
using Newtonsoft.Json.Linq;

namespace Core.Common.CommonDefinition.Response
{
    /// <summary>The fields of BaseResponseField.</summary>
    public class BaseResponse
    {
        public int ResponseCode { get; set; }
        public string Message { get; set; }
        public int Code { get; set; }
        public int CodeType { get; set; }
        public JToken Data { get; set; }
        public string ErrorServerName { get; set; }
        public JToken Meta { get; set; }
        public string MoreInfo { get; set; }
        public string DevMessage { get; set; }
        public int TimeZone { get; set; }
        public List<string> UndefinedProperties { get; set; }
        public List<object> ErrorServers { get; set; }
    }

    public class ErrorResponseService
    {
        private readonly BaseResponse m_resp = new BaseResponse();

        /// <summary>From a thrown API error: its HTTP status, CMEF code and texts.</summary>
        public ErrorResponseService(BaseApiError error)
        {
            m_resp.ResponseCode = (int)error.ResponseCode;
            m_resp.Code = (int)error.CefCode;
            m_resp.CodeType = 1;
            m_resp.Message = error.Message;
            m_resp.MoreInfo = error.MoreInfo;
            m_resp.DevMessage = error.DevMessage;
            m_resp.TimeZone = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;
        }

        /// <summary>From a reply JSON object with a failure code (keys as in SuccessResponseService).</summary>
        public ErrorResponseService(JObject resp)
        {
            m_resp.ResponseCode = (int)HttpStatusCode.BadRequest;
            m_resp.Message = resp["Message"] != null ? (string)resp["Message"] : "Failed";
            m_resp.Code = resp["Code"] != null ? (int)resp["Code"] : (int)CMEFErrorCode.CMEF_E_GENERAL_FAILED;
            m_resp.CodeType = resp["CodeType"] != null ? (int)resp["CodeType"] : 1;
            m_resp.Data = resp["Data"];
            m_resp.ErrorServerName = (string)resp["ErrorServerName"];
            m_resp.Meta = resp["Meta"];
            m_resp.MoreInfo = (string)resp["MoreInfo"];
            m_resp.DevMessage = (string)resp["DevMessage"];
            m_resp.TimeZone = resp["TimeZone"] != null ? (int)resp["TimeZone"] : System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;
            m_resp.ErrorServers = resp["ErrorServers"] != null ? new List<object>(resp["ErrorServers"]) : null;
        }

        public TMCMRestfulResponseHelperService Build()
        {
            return new TMCMRestfulResponseHelperService(m_resp, new TMCMRestfulInnerExceptionService(TMCMGenericError.UnknownError, m_resp.Message));
        }
    }
}
