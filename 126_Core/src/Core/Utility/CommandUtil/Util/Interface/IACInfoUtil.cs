namespace Core.Utility.CommandUtil.Util.Interface
{
    using System.Collections.Generic;
    using Core.Common.CommonDefinition.Paramter;

    /// <summary>
    /// Single-call contract returning AC info as parameter dictionaries.
    /// </summary>
    public interface IACInfoUtil
    {
        List<ParmDictionary> GetACInfo();
    }
}
