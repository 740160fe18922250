using System;

using CurlSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace AlmeZo.CALLEDOR.Utilities.GlobalRetroScanWrapper
{
    #region Common Types

    /// <summary>
    /// Global Retro Scan Wrapper function execution result
    /// </summary>
    public enum enGlobalRSWrapperErrorCode : int
    {
        /// <summary>
        /// The explicit values group codes by hundreds: 1xx system, 2xx request, 3xx report
        /// retrieval. New codes should stay in their band so callers can classify by range.
        /// </summary>
        RS_Success = 0,                                 //Success

        //System and lib errors
        RS_Error_NotInitialized = 101,                   //GlobalRS function is not initialized correctly

        //Error during GlobalRS API RequestURI() function
        RS_Error_Req_Exception = 201,                    //Exception during CurlWrapper.SendRequest() execution
        RS_Error_Req_InvalidFuncInput = 202,             //Error caused by invalid function input
        RS_Error_Req_RequiredField = 203,                //Error caused by invalid input of required field
        RS_Error_Req_RequiredField_Header = 204,         //Error caused by invalid input of required field header
        RS_Error_Req_RequiredField_Body = 205,           //Error caused by invalid input of required field body
        RS_Error_Req_CurlWrapper = 206,                  //Error caused by in CurlWrapper

        //Error during GlobalRS API GetReport() function
        RS_Error_Resp_Exception = 301,                   //Exception during CurlWrapper.GetResponse() execution
        /// <summary>
        /// Only a status of 200 counts as a fetched report; any other status maps here.
        /// </summary>
        RS_Error_Resp_StatusCode = 302,                  //GetReport() Request StatusCode is not 200
        /// <summary>
        /// The request was accepted but its report is not finished yet, so this is not a request
        /// failure.
        /// </summary>
        RS_Error_Resp_IncompleteReport = 303,            //GetReport() Request is not completed yet
        RS_Error_Resp_UnexpectedReportPage = 304,        //Current page is not the same as expected, with same request ID
    }
    /// <summary>
    /// No explicit values, so members are numbered 0 to 3 in declaration order; reordering or
    /// inserting changes the stored integers.
    /// </summary>
    public enum enHTTPMethod : int
    {
        GET,
        POST,
        PUT,
        DELETE
    };


    #endregion
}
