using
    System;
using log4net;
using System.Web.Configuration;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Data;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using System.Security.Cryptography;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services
{
    /// <summary>
    /// This class is designed to provide service for connection string's adding, updating, and getting.
    /// </summary>
    public class ConnectionStringService
    {
        /// <summary>
        /// Nothing in this class reads or writes this field; every call goes to ConfigUtility.
        /// </summary>
        private static string m_strconn = null;

        /// <summary>
        /// Get CALLEDOR connection string
        /// </summary>
        /// <returns>The connection string</returns>
        public static string GetConnectionString()
        {
            // Read again on every call, with no caching, so a change in configuration applies to
            // the next data-access object that is built.
            return ConfigUtility.GetConnectionString();
        }
    }
}
