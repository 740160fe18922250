/*
 * Reads how many rows a SqlBulkCopy has sent by reflecting on its non-public _rowsCopied field.
 * The FieldInfo is looked up on the first call and cached for later calls.
 */
using System.Data.SqlClient;
using System.Reflection;

namespace RegLogUtility
{
    static class SqlBulkCopyHelper
    {
        private static FieldInfo rowsCopiedField = null;

        public static int GetRowsCopied(SqlBulkCopy bulkCopy)
        {
            if (rowsCopiedField == null) 
                rowsCopiedField = typeof(SqlBulkCopy).GetField("_rowsCopied", BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.Instance);
            return (int)rowsCopiedField.GetValue(bulkCopy);
        }
    }
}
