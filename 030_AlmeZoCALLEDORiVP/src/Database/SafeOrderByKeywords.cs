/*
 * Maps caller-facing sort keys to fixed ORDER BY expressions, qualifying the columns whose names
 * also appear in other tables.
 */
using System;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.iVP.Database
{
    public class SafeOrderByKeywords
    {
        /// <summary>
        /// Uses the default case-sensitive comparer, so "identifier" finds nothing. "Identifier"
        /// yields "OSCE_iVP.payloadfilter2s.Identifier". The CVECacheClob cast means sorting
        /// compares only its first 1000 characters.
        /// </summary>
        public static readonly Dictionary<string, string> MAPPING = new Dictionary<string, string>()
        {
            { "Identifier",             PayloadFilter2.TABLE_NAME + ".Identifier"                },
            { "PayloadFilterName",      PayloadFilter2.TABLE_NAME + ".Name"                      },
            { "Type",                   "Type"                                                   },
            { "Severity",               "Severity"                                               },
            { "Issued",                 "Issued"                                                 },
            { "Mode",                   "Mode"                                                   },
            { "CvssScore",              "CvssScore"                                              },
            { "MSCache",                "MSCache"                                                },
            { "CVECacheClob",           "CAST(CVECacheClob AS VARCHAR(1000))"                    },
            { "ConnectionTypeName",     ConnectionType.TABLE_NAME + ".Name"                      },
        };
    }
}
