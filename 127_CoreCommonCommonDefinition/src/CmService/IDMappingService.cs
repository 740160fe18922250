/*
 * Returns a string-to-string dictionary for a chosen ID mapping table and string table. It
 * forwards to one SDK StringTableService per wrapper inside IlogExtensions.TryCatchException.
 */
using System.Collections.Generic;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using log4net;
using Core.Common.CommonDefinition.Extensions;

namespace Core.Common.CommonDefinition.CmService
{
    public interface IStringTableService
    {
        /// <summary>
        /// The two table arguments come from different enum types, IDMappingService.TableName and
        /// StringTableService.TableName, so passing them in the wrong order does not compile.
        /// </summary>
        Dictionary<string, string> GetIdMappingMappedIdName(IDMappingService.TableName idMappingTableName, StringTableService.TableName stringTableName);
    }

    class MyStringTableService: IStringTableService
    {
        private readonly StringTableService stringTableService = new StringTableService();

        public Dictionary<string, string> GetIdMappingMappedIdName(IDMappingService.TableName idMappingTableName, StringTableService.TableName stringTableName)
        {
            return IlogExtensions.TryCatchException(() => { return stringTableService.GetIdMappingMappedIdName(idMappingTableName, stringTableName); });
        }
    }
}
