/*
 * Builds an in-memory entity tree from rows with Guid, ParentGuid and DisplayName columns, and
 * gives each node a folder path made of the display names from the root down, joined by
 * backslashes. Import must run before GenerateFolderPath: Import fills the Guid-keyed map and
 * links children to parents, then GenerateFolderPath walks down from the remembered root. Export
 * returns that same map, so changes the caller makes to it affect the tree's own nodes.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace EntityFolderPathGenerator.NET
{
    class EntityTree
    {
        /// <summary>
        /// Keyed by Guid exactly as read, so lookups are case-sensitive, and a duplicate Guid makes
        /// Dictionary.Add throw ArgumentException during Import.
        /// </summary>
        private Dictionary<string, EntityTreeNode> dictEntityTreeMap;
        /// <summary>
        /// Guid of a row whose ParentGuid was null; if several such rows exist, the last one
        /// imported is kept.
        /// </summary>
        private string strRootGuid;

        public EntityTree()
        {
            Initialize();
        }

        public EntityTree(DataTable dtEntityTreeNode)
        {
            Initialize();
            Import(dtEntityTreeNode);
        }

        private void Initialize()
        {
            dictEntityTreeMap = new Dictionary<string, EntityTreeNode>();
            strRootGuid = string.Empty;
        }

        public void Import(DataTable dtEntityTreeNode)
        {
            EntityTreeNode entityTreeNode;

            foreach (DataRow dataRow in dtEntityTreeNode.Rows)
            {
                entityTreeNode = new EntityTreeNode();
                entityTreeNode.Guid = (string)dataRow["Guid"];
                // A database NULL arrives as DBNull, so the string cast throws
                // InvalidCastException, and that is how the root row is recognized.
                try
                {
                    entityTreeNode.ParentGuid = (string)dataRow["ParentGuid"];
                }
                catch (InvalidCastException ice)
                {
                    Console.WriteLine(ice);
                    Console.WriteLine("Guid[{0}] is root node!", entityTreeNode.Guid);
                    entityTreeNode.ParentGuid = string.Empty;
                    strRootGuid = entityTreeNode.Guid;
                }
                entityTreeNode.DisplayName = (string)dataRow["DisplayName"];
                dictEntityTreeMap.Add(entityTreeNode.Guid, entityTreeNode);
            }

            foreach (EntityTreeNode val in dictEntityTreeMap.Values)
            {
                // The root's empty ParentGuid matches no key, so the root is also reported by the
                // message below.
                if (dictEntityTreeMap.ContainsKey(val.ParentGuid) == true)
                {
                    dictEntityTreeMap[val.ParentGuid].ChildGuids.Add(val.Guid);
                }
                else
                {
                    Console.WriteLine("Guid[{0}] doesn't have existed parent!", val.Guid);
                }
            }

        }

        /// <summary>
        /// Needs a root found by Import; with none, looking up the empty key throws
        /// KeyNotFoundException. Nodes not reachable from the root keep a null FolderPath.
        /// </summary>
        public void GenerateFolderPath()
        {
            TraverseTree(strRootGuid, string.Empty);
        }

        private void TraverseTree(string strGuid, string strFolderPath)
        {
            EntityTreeNode entityTreeNode = dictEntityTreeMap[strGuid];
            // Starting from an empty path gives a leading separator: root "Site" with child
            // "Floor1" yields "\Site" and then "\Site\Floor1".
            string strCurrentFolderPath = strFolderPath + "\\" + entityTreeNode.DisplayName;
            entityTreeNode.FolderPath = strCurrentFolderPath;

            foreach (string childGuid in entityTreeNode.ChildGuids)
            {
                TraverseTree(childGuid, strCurrentFolderPath);
            }

            dictEntityTreeMap[strGuid] = entityTreeNode;
        }

        public Dictionary<string, EntityTreeNode> Export()
        {
            return dictEntityTreeMap;
        }
    }
}
