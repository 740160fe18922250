/*
 * Holds one row of the pattern tree table, one per category, sub-category, vendor, application or
 * version. ParentSelector links a row to its parent's Base64 selector, and CommitPatternTree maps
 * every public property to a column of the same name.
 */
using System;

namespace AlmeZo.iAC.IacTMCSSUpdateHandler
{
    class PatternTreeModel
    {
        public string Selector { get; set; }
        public string Name { get; set; }
        public TreeType NodeType { get; set; }
        public int AirScore { get; set; }
        public int GlobalUsage { get; set; }
        public int ApacUsage { get; set; }
        public int EmeaUsage { get; set; }
        public int JpnUsage { get; set; }
        public int LarUsage { get; set; }
        public int NabuUsage { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public string ParentSelector { get; set; }
        public int Ordering { get; set; }
        public DateTime CreatedTime { get; set; }

        public PatternTreeModel()
        {
            // Ordering stays 0 except on vendor rows, which ProcessVendors numbers from 1 in name
            // order.
            Ordering = 0;
            AirScore = -1;
            GlobalUsage = -1;
            ApacUsage = -1;
            EmeaUsage = -1;
            JpnUsage = -1;
            LarUsage = -1;
            NabuUsage = -1;
            MajorVersion = -1;
            MinorVersion = -1;
            ParentSelector = string.Empty;
            // CommitPatternTree writes this exact value as null, and Save always replaces it with
            // the current UTC time.
            CreatedTime = DateTime.Parse("1970-01-01 00:00:00");
        }
    }
}
