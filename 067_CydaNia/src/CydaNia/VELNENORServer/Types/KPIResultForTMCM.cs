/*
 * Groups KPIResult entries for one enterprise, with generated and compare times held as strings
 * and a schedule error code.
 */
using System;
using System.Collections.Generic;

namespace CydaNia.VELNENORServer.Types
{
    public class KPIResultForCALLEDOR
    {
        public String EnterpriseName;
        public String GeneratedDateTime;
        public String CompareDateTime;
        public TMCMKPIErrorCode ScheduleKPIErrorCode;
        public List<KPIResult> KPIResultList;
    }
}
