/*
 * Declares what category nodes add to INode: a name dictionary, the source selector pair and
 * enumerator, the owning tree, and initialization from that enumerator.
 */
using System.Collections.Generic;
using AlmeZo.iAC.CsslTree.Util;

namespace AlmeZo.iAC.CsslTree
{
    public interface ICategory : INode
    {
        Dictionary<string, string> Names { get; }
        KeyValuePair<long, Selector> SourceSelector { get; }
        StackedEnumerator<KeyValuePair<long, Selector>> Source { get; set; }
        CsslTree ParentTree { get; }

        ICategory InitFrom(StackedEnumerator<KeyValuePair<long, Selector>> source);
    }
}
