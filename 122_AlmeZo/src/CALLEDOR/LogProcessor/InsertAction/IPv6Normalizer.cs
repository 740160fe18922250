/*
 * Rewrites IP address list parameters into standard notation for the stored procedures listed in a
 * fixed table keyed by lowercase procedure name. Conversion errors are logged, and the parameter
 * keeps its bound value.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;

namespace AlmeZo.CALLEDOR.LogProcessor.InsertAction
{
    class IPv6Normalizer
    {
        /// <summary>
        /// Key: SP Name 
        /// Value: 
        ///     Tuple.Item1: retained original data
        ///     Tuple.Item2: Parameters needed to convert
        /// </summary>
        private static readonly Dictionary<string, Tuple<bool, List<string>>> SpParmMappings =
            new Dictionary<string, Tuple<bool, List<string>>>()
            {
                {
                    "sp_updatestatuslogcommoninfo",
                    Tuple.Create(false, new List<string> { "@EI_IPAddressList" })
                },
            };

        public static void ReplaceIPAddr(string strSpName, ref SqlParameter sqlParm)
        {
            try
            {
                // The incoming name is lowercased before the lookup, so table keys must be written
                // in lowercase.
                if (SpParmMappings.ContainsKey(strSpName.ToLower()))
                {
                    var converSetting = SpParmMappings[strSpName.ToLower()];

                    var retainedOriginal = converSetting.Item1;
                    var lstNeedConversion = converSetting.Item2;

                    foreach (var needConver in lstNeedConversion)
                    {
                        if (sqlParm.ParameterName == needConver)
                        {
                            // Parameter names are compared case-sensitively. A null value throws
                            // here, and the catch logs it.
                            sqlParm.Value = TMCMIPv6Util.GetIPAddressListStandardNotation(sqlParm.Value.ToString(), retainedOriginal);
                        }
                    }
                }
            }
            catch (Exception err)
            {
				Logger.Instance.ErrorFormat("[IPv6] Exception : {0}", err.ToString());
            }


        }
    }
}
