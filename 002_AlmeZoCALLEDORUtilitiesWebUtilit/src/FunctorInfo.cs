/*
 * Describes a function available in ad hoc queries: its id, how many parameters it takes and its
 * function string. It is a plain data holder, and ParameterNum stays zero until set.
 */
using System;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    /// <summary>
    /// Responsible for loading and parsing UIMeta Function definitions.
    /// </summary>
    public class FunctorInfo
    {
        private String id;
        private int _parameterNum;
        private String _functorString;

        public String FunctorID
        {
            get { return id; }
            set { id = value; }
        }

        public int ParameterNum
        {
            get { return _parameterNum; }
            set { _parameterNum = value; }
        }

        public String FunctorString
        {
            get { return _functorString; }
            set { _functorString = value; }
        }
    }
}
