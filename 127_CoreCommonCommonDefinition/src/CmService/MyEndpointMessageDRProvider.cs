/*
 * Wraps one SDK EndpointMessageDRProvider, created with the zero value of
 * EndpointMessageDRApiType, and forwards each member to it inside
 * IlogExtensions.TryCatchException. Headers, query string, form body and Reset all reach the same
 * held instance that Execute and Status use. CmServiceFactory builds a new wrapper, and so a new
 * SDK provider, on each call made without an override.
 */
using System.Collections.Generic;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using log4net;
using Core.Common.CommonDefinition.Extensions;

namespace Core.Common.CommonDefinition.CmService
{
    class MyEndpointMessageDRProvider : IEndpointMessageDRProvider
    {
        private readonly EndpointMessageDRProvider endpointMessageDRProvider = new EndpointMessageDRProvider(default(EndpointMessageDRApiType));
        /// <summary>
        /// Reads the SDK status anew on every get; nothing is cached here.
        /// </summary>
        public EndpointMessageDRStatus Status { get => IlogExtensions.TryCatchException(() => { return endpointMessageDRProvider.Status; }); }
        public void SetFormBody(IDictionary<string, string> dict)
        {
            IlogExtensions.TryCatchException(() => { endpointMessageDRProvider.SetFormBody(dict); });
        }
        public void SetHeaders( IDictionary<string, IEnumerable<string>> dict)
        {
            IlogExtensions.TryCatchException(() => { endpointMessageDRProvider.SetHeaders(dict); });
        }
        public void SetQueryString( IDictionary<string, string> dict)
        {
            IlogExtensions.TryCatchException(() => { endpointMessageDRProvider.SetQueryString(dict); });
        }

        public  void Reset(EndpointMessageDRApiType apiType)
        {
            IlogExtensions.TryCatchException(() => { endpointMessageDRProvider.Reset(apiType); });
        }

        public  EndpointMessageDRResponse Execute()
        {
            return IlogExtensions.TryCatchException(() => { return endpointMessageDRProvider.Execute(); });
        }
    }
}
