namespace Core.Utility.CommandUtil.Util.Interface
{
    using System.Collections.Generic;
    using Core.Common.CommonDefinition.Error;
    using Core.Common.CommonDefinition.Paramter;
    using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

    /// <summary>
    /// Fills a list of detection log entries from a query dictionary through an out parameter, and
    /// returns a CMEFErrorCode as status.
    /// </summary>
    public interface IADEDetectionUtil
    {
        CMEFErrorCode GetDetectionLog(out List<ParmDictionary> adeInfoList, ParmDictionary queryKVP);
    }
}
