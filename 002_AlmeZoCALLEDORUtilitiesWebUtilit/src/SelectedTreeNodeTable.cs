/*
 * Stores and reads, through stored procedures, the tree node GUIDs selected for a reference key.
 * UpdateByRefKey replaces the whole set by deleting, then reinserting.
 */
using System;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.Configuration;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    public class SelectedTreeNodeTable
    {
        private const string SELECTED_TREE_NODE_TABLE_NAME = "tb_SelectedTreeNodes";

        public static void Insert(string guidList, string referenceKey, IConnectionString connStrReader)
        {
            // Each comma-separated entry is trimmed and inserted with its own call; an empty
            // guidList still gives one entry, an empty string.
            string[] guids = guidList.Split(',');
            foreach (string Guid in guids)
            {
                StoreProcedures.sp_InsertSelectedTreeNodes(Guid.Trim(),referenceKey, connStrReader);
            }
        }

        public static void DeleteByReferenceKey(string refKey, IConnectionString connStrReader)
        {
            StoreProcedures.sp_DeleteSelectedTreeNodesByRefKey(refKey,connStrReader);
        }

        public static void UpdateByRefKey(string guidList,string refKey, IConnectionString connStrReader)
        {
            // Delete runs first so only the new list remains; in the reverse order the rows just
            // inserted would be removed.
            DeleteByReferenceKey(refKey, connStrReader);
            Insert(guidList, refKey, connStrReader);
        }

        public static string GetSelectedTreeNodeListByReferenceKey(string refKey, IConnectionString connStrReader)
        {
            return StoreProcedures.sp_getSelectTreeNodeGuidListByReferenceKey(refKey, connStrReader);
        }
    }
}
