/*
 * Defines what every tree node exposes: name, selector, ETag, parent and child links, and JSON
 * output to a stream.
 */
using System.Collections.Generic;
using System.IO;

namespace AlmeZo.iAC.CsslTree
{
    public interface INode
    {
        string Name { get; }
        Selector Selector { get; }
        string ETag { get; }
        IEnumerable<INode> ChildNodes { get; }
        INode ParentNode { get; }

        void ToJson(Stream stream);
    }
}
