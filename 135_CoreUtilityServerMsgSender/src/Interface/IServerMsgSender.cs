using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.BaseUtil.WebConnector;
using Newtonsoft.Json.Linq;

namespace Core.Utility.ServerMsgSender.Interface
{
    /// <summary>
    /// Contract for sending one logical command to one or more console servers in a batch. A send
    /// runs in three steps that must keep their order: PreSendRequest builds one connector per
    /// target server, SendRequestAsync runs each connector, and PostSendRequest sorts the finished
    /// connectors into success and error replies. Send is the whole pipeline in one call and
    /// reports its outcome through the keys of the returned dictionary rather than by throwing. The
    /// contentId of -1 and the null HttpContext are the defaults for calls that give neither value.
    /// SetTimeout should be called before sending so that it can affect the requests that follow.
    /// </summary>
    public interface IServerMsgSender
    {
        /// <summary>
        /// Sends the specified parms.
        /// </summary>
        /// <param name="parms">The parms.</param>
        /// <returns>The output parameter dictionary.</returns>
        ///  <see cref="ParmDictionary.RESULT_CODE"/>
        ///  <see cref="ParmDictionary.RESULT_FAIL_REASON"/>
        ///  <see cref="ParmDictionary.REQUEST_CONTENT"/>
        ///  <see cref="ParmDictionary.BATCH_RESPONSES"/>
        ///  <see cref="ParmDictionary.GROUPS"/>
        ParmDictionary Send(ParmDictionary parms);

        /// <summary>
        /// Pres the send request.
        /// </summary>
        /// <param name="httpMethod">The HTTP method.</param>
        /// <param name="serverEntity">The TMCM server entity.</param>
        /// <param name="parms">The parms.</param>
        /// <param name="reqJsonObj">The request Json object.</param>
        /// <param name="currentHttpContext">The current HTTP context.</param>
        /// <param name="contentId">The content id.</param>
        /// <returns>The connector of request to server's connection.</returns>
        ///  <see cref="ParmDictionary.PORT"/>
        ///  <see cref="ParmDictionary.HOSTNAME"/>
        ///  <see cref="ParmDictionary.HTTP_API_PATH"/>
        ///  <see cref="ParmDictionary.USE_TASK"/>
        ///  <see cref="ParmDictionary.JSON_DICTIONARY"/>
        /// <see cref="ParmDictionary.TOKEN_TYPE"/>
        /// <see cref="ParmDictionary.REQUEST_ID"/>
        AWebConnector PreSendRequest(string httpMethod, AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared.TMCMServerEntity serverEntity, ParmDictionary parms, JObject reqJsonObj, HttpContext currentHttpContext = null, int contentId = -1);

        /// <summary>
        /// Send request by connector in async.
        /// </summary>
        /// <param name="connector">The connector.</param>
        /// <returns>Return is success or not.</returns>
        Task<bool> SendRequestAsync(AWebConnector connector);

        /// <summary>
        /// Post process of request by connector.
        /// </summary>
        /// <param name="parms">The parms.</param>
        /// <param name="connectors">The connectors.</param>
        /// <param name="successResponses">The success responses.</param>
        /// <param name="errorResponses">The error responses.</param>
        void PostSendRequest(ParmDictionary parms, List<AWebConnector> connectors, out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses);

        /// <summary>
        /// Sets the timeout.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        void SetTimeout(int timeout);
    }
}
