using System.Collections.Generic;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services
{
    /// <summary>
    /// Builds and runs one cloud email request: reset to pick the API, set headers, query and form
    /// values, then execute.
    /// </summary>
    public interface IEndpointMessageDRProvider
    {
        /// <summary>
        /// Return the status of set dataset
        /// </summary>
        EndpointMessageDRStatus Status { get; }

        /// <summary>
        /// Reset the dataset and restore to default (un-setting all values)
        /// </summary>
        void Reset(EndpointMessageDRApiType apiType);

        /// <summary>
        /// The key of dictionary should be header name, and the value should be header values
        /// </summary>
        void SetHeaders(IDictionary<string, IEnumerable<string>> dict);

        /// <summary>
        /// The key of dictionary should be query string name, and the value should be query string value
        /// </summary>
        void SetQueryString(IDictionary<string, string> dict);

        /// <summary>
        /// The key of dictionary should be form variable name, and the value should be form variable value with un-escaped value(DO NOT encode form variable to % hex notation)
        /// </summary>
        void SetFormBody(IDictionary<string, string> dict);

        /// <summary>
        /// 這個 api 等同於 RestfulServiceController.NET.RESTfulAPIHelper.ExecuteAPIWithValidationReturnJsonResult()，但是這邊是由簡單、固定方式提供 interface
        /// </summary>
        EndpointMessageDRResponse Execute();
    }
}
