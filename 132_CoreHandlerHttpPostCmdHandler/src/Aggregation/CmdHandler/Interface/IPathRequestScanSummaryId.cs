/*
 * Supplies the path, inside a request, of the object that maps server ids to scan-summary item
 * arrays. Implementers return the path that the target-list lookup reads.
 */
using CommonDefinition.Interface;
using Core.Common.CommonDefinition.Paramter;
using Newtonsoft.Json.Linq;
using CommonDefinition = Core.Common.CommonDefinition;
using CommonDefinitionLog = Core.Common.CommonDefinition.Log;
using HttpPostCmdHandlerAggregationCmdHandlerInterface = Core.Handler.HttpPostCmdHandler.Aggregation.CmdHandler.Interface;
using log4net;

namespace Core.Handler.HttpPostCmdHandler.Aggregation.CmdHandler.Interface
{
    public interface IPathRequestScanSummaryId
    {
        string GetPathRequestScanSummaryId();
    }
}
