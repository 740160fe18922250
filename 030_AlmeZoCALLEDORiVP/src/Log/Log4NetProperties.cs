/*
 * Holds the logger name that the persistence classes pass to log4net's LogManager.
 */
using System;

namespace AlmeZo.CALLEDOR.iVP.Log
{
    public class Log4NetProperties
    {
        public const String Log_File_POSTFIX = "OSCE_iVP";
    }
}
