/*
 * Defines a disposable handle exposing a SqlConnection, and a pool contract that hands out such
 * handles and takes slots back.
 */
using System;
using System.Data.SqlClient;

namespace AlmeZo.CALLEDOR.Utilities.DB
{
    /// <summary>
    /// DB connection collection class
    /// </summary>
    public interface IAutoConn : IDisposable
    {
        SqlConnection SqlConn
        {
            get;
        }
    }

    public interface IConnectionPool
    {
        IAutoConn GetConnection();
        void ReturnConn();
    }

}
