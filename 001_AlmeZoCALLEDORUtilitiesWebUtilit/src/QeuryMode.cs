/*
 * Defines the two query modes, synchronized and asynchronized.
 */
using System.Data.Common;


namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    public enum QeuryMode
    {
        Synchorized,
        Asynchronized
    }
}
