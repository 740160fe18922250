/*
 * Plain data shapes that the debug page serializes to JSON: a list of handler names, a list of
 * process names, and a response envelope that pairs any payload in data with a Meta block holding
 * result, code and message strings.
 */
using System;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIDebugPageUtility.DataModels
{
    //Handler List
    public class HandlerList
    {
        public List<String> Handlers { get; set; }
    }

    //ProcessList
    public class ProcessList
    {
        public List<String> Process { get; set; }
    }

    //Meta Data of output
    public class GeneralMeta
    {
        public String Result { get; set; }
        public String ErrorCode { get; set; }
        public String ErrorMsg { get; set; }
    }

    //General output with Response
    public class GeneralResponse
    {
        public object data { get; set; }
        public GeneralMeta Meta { get; set; }
    }
}
