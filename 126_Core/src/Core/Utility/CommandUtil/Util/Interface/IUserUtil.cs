/*
 * Declares lookups of accessible agents and endpoints from server tuid arrays or server entity
 * lists, returning flat string lists or MyDictionary maps keyed by string.
 */
using Core.Common.CommonDefinition.Entity;
using System;
using System.Collections.Generic;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Utility.CommandUtil.Util.Interface
{
    public interface IUserUtil
    {
        MyDictionary<string, List<EndpointEntity>> GetAccessibleAgentInfo(String[] serverTuidList);
        List<string> GetAccessibleAgentTuidList(String[] serverIdList);
        List<string> GetServerTuidListByTMCMServerEntityList(List<TMCMServerEntity> serverEntityList);
        MyDictionary<String, List<EndpointEntity>> GetAccessibleWinServerTuid2MacServerEntityList(List<TMCMServerEntity> macAndWinServerEntityList);
    }
}
