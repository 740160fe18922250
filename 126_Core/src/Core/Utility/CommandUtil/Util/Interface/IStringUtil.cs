using System;

namespace Core.Utility.CommandUtil.Util.Interface
{
    /// <summary>
    /// StringUtil : util interface for format manipulation and processing with String
    /// </summary>
    public interface IStringUtil
    {
        /// <summary>
        /// get 32 charactors Guid sring without '-'
        /// <para></para>
        /// <value>Naming Rule : GUID, 32 charactors without '-', upper case</value>
        /// </summary>
        string NewGuidWithNoDash();

        /// <summary>
        /// convert TUID String to GUID String (without "-") 
        /// <para></para>
        /// <value>Naming Rule : Guid, 32 charactors without '-', upper case</value>
        /// </summary>
        string ConvertTuidToGuid(string tuid);

        /// <summary>
        /// convert GUID String (without "-") to TUID String
        /// <para></para>
        /// <value>Naming Rule : TUID, 8-4-4-4-12 charactors with '-', upper case</value>
        /// </summary>
        string ConvertGuidToTuid(string guid);
    }
}
