using System.Collections.Generic;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;

namespace Core.Common.CommonDefinition.CmService
{
    public interface IStringTableService
    {
        /// <summary>  
        ///  Get the dictionary mapping values of the mapping id of StringTable and IDMapping from database.
        /// </summary>
        Dictionary<string, string> GetIdMappingMappedIdName(IDMappingService.TableName idMappingTableName,
            StringTableService.TableName stringTableName);
    }
}
