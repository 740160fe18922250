/*
 * Supplies the fixed set of category selectors that mark software as gray. PatternController
 * writes gray-software rows only for nodes whose Base64 selector, or whose parent category's
 * selector, equals one of these strings.
 */
using System.Collections.Generic;
using System.Linq;

namespace AlmeZo.iAC.IacTMCSSUpdateHandler
{
    class GraySoftware
    {
        /// <summary>
        /// These values are compared by exact string equality with Base64 selectors, so each one
        /// must match that encoding character for character.
        /// </summary>
        const string KeyLoggers = "W3siaWQiOlsiaGlnaC1yaXNrLWFwcGxpY2F0aW9ucyIsImtleS1sb2dnZXJzIl19XQ==";
        const string PasswordCrackers = "W3sbbLCsCtwceSgsdK2ctLNaEZTotInsT5A3eG3piwFzSxApm3L5n0GvXXIvMSUtBIWsNn67PS==";
        const string ProxyAnonymizers = "W3siaWQiOlsiaGlnaC1yaXNrLWFwcGxpY2F0aW9ucyIsInByb3h5LWFub255bWl6ZXJzIl19XQ==";
        const string P2p = "W3siaWQiOlsicDJwIl19XQ==";
        const string PacketAnalyzer = "W3siaWQiOlsic3lzdGVtLXRvb2xzIiwicGFja2V0LWFuYWx5emVyIl19XQ==";



        //需要高中低风险应用程序列表 (taken from CS code)
        //GET_ALL_HIGH_LOW_RISK_CATEGORY FROM SW MANAGEMENT TREE
        public List<string> GetAllHighLowRiskCategory()
        {
            return new List<string>()
                    {
                          KeyLoggers
                        , PasswordCrackers
                        , ProxyAnonymizers
                        , P2p
                        , PacketAnalyzer
                    };
        }

    }
}
