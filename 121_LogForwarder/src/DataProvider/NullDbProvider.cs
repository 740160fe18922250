using System;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;

namespace LogForwarder.DataProvider
{
    class NullDbProvider : IDbProvider
    {
        public NullDbProvider() { }
        /// <summary>
        /// The finalizer calls Dispose, which always throws. The empty catch keeps that exception
        /// from escaping during finalization.
        /// </summary>
        ~NullDbProvider(){ try { Dispose(); } catch (Exception) { } }

        public void QueryData(string strScript, ref QueryDataResult result)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void QueryData(string strScript, ref QueryDataResult result, ref CursorData cursor)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void QueryDataEx(string strScript, ref QueryDataResult result, ref CursorDataEx cursorEx)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public void QueryDataEx(string sectionName, string strScript, ref QueryDataResult result, ref CursorDataEx cursorEx)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public void QueryData(string sectionName, string strScript, ref QueryDataResult result, ref CursorData cursor)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public string[] GetServerAgentIDs()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        /// <summary>
        /// Because Dispose throws as well, a using block around this provider raises an exception
        /// when it exits.
        /// </summary>
        public void Dispose()
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
