using System.Data.Common;

using AlmeZo.WebSecurity.Bitwise.MembershipProvider.Cache.Backup;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Db;
using AlmeZo.Db.Extend;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    /// <summary>
    /// Tells whether a query runs synchronously or asynchronously. Member names are kept as
    /// spelled.
    /// </summary>
    public enum QeuryMode
    {
        Synchorized,
        Asynchronized
    }
}
