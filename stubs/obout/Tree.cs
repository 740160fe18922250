// Stands in for obout_ASPTreeView_2_NET.Tree (the obout Suite ASP.NET TreeView control: a commercial DLL, not on NuGet):
// holds the nodes added to it (the root, then each node under its parent's id) and writes them as nested HTML lists.
using System.Collections.Generic;
using System.Text;

namespace obout_ASPTreeView_2_NET
{
    public class Tree
    {
        class Node { public string Id, Html, Image, Url; public bool Expanded; public List<Node> Children = new List<Node>(); }

        readonly Dictionary<string, Node> m_nodes = new Dictionary<string, Node>();
        Node m_root;

        public void AddRootNode(string html, string expanded, string image)
        {
            m_root = m_nodes["root"] = new Node { Id = "root", Html = html, Image = image, Expanded = true };
        }

        public void Add(string parentId, string id, string html, bool expanded, string image, string url)
        {
            Node node = m_nodes[id] = new Node { Id = id, Html = html, Expanded = expanded, Image = image, Url = url };
            m_nodes[parentId].Children.Add(node);
        }

        public override string ToString()
        {
            StringBuilder html = new StringBuilder();
            if (m_root != null) Write(m_root, html);
            return html.ToString();
        }

        static void Write(Node node, StringBuilder html)
        {
            html.AppendFormat("<li id=\"{0}\"{1}>{2}{3}", node.Id, node.Expanded ? " class=\"expanded\"" : "", node.Image, node.Html);
            if (node.Children.Count > 0)
            {
                html.Append("<ul>");
                foreach (Node child in node.Children) Write(child, html);
                html.Append("</ul>");
            }
            html.Append("</li>");
        }
    }
}
