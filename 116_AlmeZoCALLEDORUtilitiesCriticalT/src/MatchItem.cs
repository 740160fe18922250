/*
 * Compiled test deciding whether a log's field map belongs to category for logType.
 */
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.CriticalThreatEngine
{
    interface MatchItem
    {
        int logType { get; }
        int category { get; }
        bool Match(Dictionary<int, string> dicLog);
    }
}
