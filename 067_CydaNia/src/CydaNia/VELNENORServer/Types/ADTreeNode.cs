/*
 * Plain data for one tree node; Type is an unconstrained int and DrillDown defaults to false.
 */
using System;

namespace CydaNia.VELNENORServer.Types
{
    public class ADTreeNode
    {
        public string NodeIndex;
        public string DisplayName;
        public string NodeID;
        public int Type;
        public bool DrillDown;    
    }
}
