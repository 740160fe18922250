/*
 * These node kinds are stored as these integers in NodeType columns, so renumbering them changes
 * stored data.
 */
using System;

namespace AlmeZo.iAC.IacTMCSSUpdateHandler
{
    enum TreeType : int
    {
        Category = 0,
        SubCategory = 1,
        Vendor = 2,
        Application = 3,
        Version = 4
    }

   
}
