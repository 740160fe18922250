/*
 * Holds one row of the gray-software table. CommitGrayTree turns each public property into a
 * column of the same name, so property names must match the destination table's columns.
 */
using System;

namespace AlmeZo.iAC.IacTMCSSUpdateHandler
{
    class GraySoftwareTreeModel
    {
        public string Selector { get; set; }
        public string Name { get; set; }
        public TreeType NodeType { get; set; }
        public string Vendor { get; set; }
        public int AirScore { get; set; }
        public int GlobalUsage { get; set; }
        public int ApacUsage { get; set; }
        public int EmeaUsage { get; set; }
        public int JpnUsage { get; set; }
        public int LarUsage { get; set; }
        public int NabuUsage { get; set; }
        public string ParentSelector { get; set; }
        public DateTime CreatedTime { get; set; }

        public GraySoftwareTreeModel()
        {
            // -1 marks a score or usage that was never filled in. For example, a gray application
            // keeps -1 in a region until some version reports more than 0 there.
            AirScore = -1;
            GlobalUsage = -1;
            ApacUsage = -1;
            EmeaUsage = -1;
            JpnUsage = -1;
            LarUsage = -1;
            NabuUsage = -1;
            ParentSelector = string.Empty;
            Vendor = string.Empty;
            CreatedTime = DateTime.Parse("1970-01-01 00:00:00");

        }
    }
}
