/*
 * Declares a single contract that builds a QueryCommand from a wrapped query document and a
 * connection string.
 */
using System.Data.Common;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    public interface IQueryCommandCreator
    {
        QueryCommand GetQueryCommand(QueryDocWrapper docWrapper, string connStr);
    }
}
