/*
 * Holds one tree entry: its Guid, its parent's Guid, its display name, its computed folder path,
 * and the Guids of its children, which EntityTree fills during Import.
 */
using System;
using System.Collections.Generic;

namespace EntityFolderPathGenerator.NET
{
    class EntityTreeNode
    {
        private string strGuid;
        private string strParentGuid;
        /// <summary>
        /// Created in the constructor and exposed without a setter, so callers add children to this
        /// same list instead of replacing it.
        /// </summary>
        private List<string> listChildGuids;
        private string strDisplayName;
        private string strFolderPath;

        public string Guid
        {
            get { return strGuid; }
            set { strGuid = value; }
        }

        public string ParentGuid
        {
            get { return strParentGuid; }
            set { strParentGuid = value; }
        }

        public List<string> ChildGuids
        {
            get { return listChildGuids; }
        }

        public string DisplayName
        {
            get { return strDisplayName; }
            set { strDisplayName = value; }
        }

        public string FolderPath
        {
            get { return strFolderPath; }
            set { strFolderPath = value; }
        }

        public EntityTreeNode()
        {
            listChildGuids = new List<string>();
        }
    }
}
