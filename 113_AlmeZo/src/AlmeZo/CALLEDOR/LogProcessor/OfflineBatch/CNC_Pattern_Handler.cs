/*
 * Declares two delegate signatures that pass IntPtr values and return an int.
 */
using System;
using System.Xml.Serialization;

using log4net;

using AlmeZo.CALLEDOR.LogProcessor.Common;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    /// <summary>
    /// The ref parameter lets the callee write an IntPtr back into the caller's variable.
    /// </summary>
    public delegate int fnType_TMIA_openCnCDB(ref IntPtr pphDB, IntPtr phOpenOptions, string cszPatternDir);
    public delegate int fnType_TMIA_setCnCDBImportOptionsNumOfVerToKeep(IntPtr phImportOptions, uint ui32NumOfVerToKeep);
}
