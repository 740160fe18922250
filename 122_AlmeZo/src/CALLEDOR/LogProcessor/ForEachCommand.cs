/*
 * Repeats a list of child commands over each entry of a repeated element inside an MCP message.
 * The numeric path, split on '/', leads through nested groups to an element array. Execute walks
 * every step but the last as a group, takes the last step as the array, and runs each child once
 * per array entry with that entry's group as the message. When a step is missing, a required
 * command throws ArgumentNullException and an optional one does nothing.
 */
using System;
using System.Linq;
using System.Xml.XPath;
using AlmeZo.CALLEDOR.MCP;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    public class ForEachCommand : ICommand
    {
        private readonly PathChain m_pathChain = new PathChain();
        private readonly char[] LOG_META_Path_Splitter = { '/' };
        private List<ICommand> m_inserterCmds = new List<ICommand>();
        /// <summary>
        /// This stays false unless it is set by the two-argument constructor.
        /// </summary>
        private bool m_isRequired;

        public ForEachCommand(string path)
        {
            if (path == null){ throw new ArgumentNullException(); }
            splitPathChain(path);
        }

        public ForEachCommand(string path, bool isRequired)
        {
            if (path == null) { throw new ArgumentNullException(); }
            splitPathChain(path);
            m_isRequired = isRequired;
        }

        public PathChain PathChain
        {
            get { return m_pathChain; }
        }

        public bool IsRequired
        {
            get { return m_isRequired; }
        }

        public void AddBulkInsert(ICommand cmd)
        {
            if (cmd == null){ throw new ArgumentNullException(); }
            m_inserterCmds.Add(cmd);
        }

        private void splitPathChain(string path)
        {
            // "/3/12/" becomes [3, 12]. Empty segments are dropped, and a non-numeric segment
            // makes Int32.Parse throw FormatException.
            foreach (string s in path.Split(LOG_META_Path_Splitter, StringSplitOptions.RemoveEmptyEntries))
            {
                m_pathChain.Add(Int32.Parse(s));
            }
        }

        #region ICommand Members

        public void Execute(ICommandArgs args)
        {
            if (args == null){ throw new ArgumentNullException(); }
            bool isExisted = true;

            Message mcpMessage = args.MCPMessage;
            // Every step but the last must be a group, and each hit replaces mcpMessage with the
            // nested group.
            for (int i = 0; i < m_pathChain.Count - 1; i++)
            {
                if (mcpMessage.Elements.Contains(m_pathChain[i]))
                {
                    mcpMessage = mcpMessage.Elements.GetById(m_pathChain[i]).GetGroup();
                }
                else
                {
                    // Marking the path as absent stops the final lookup from running when the
                    // command is optional.
                    isExisted = false;

                    if (m_isRequired)
                    {
                        throw new ArgumentNullException(string.Format("Cannot find MCP Message element in following path [{0}]", m_pathChain.ToString()));
                    }
                }
            }

            if (isExisted)
            {
                IMsgElementArray elemArray = null;

                if (mcpMessage.Elements.Contains(m_pathChain[m_pathChain.Count - 1]))
                {
                    elemArray = mcpMessage.Elements.GetById(m_pathChain[m_pathChain.Count - 1]).GetElementArray();
                    for (int i = 0; i < elemArray.Count; ++i)
                    {
                        IMsgElement elem = elemArray[i];
                        // Each child gets the original queue message and state, with only this
                        // entry's group as its message.
                        CommandArgs cmdArgs = new CommandArgs(args.MQMessage, elem.GetGroup(), args.State);
                        foreach (ICommand cmd in m_inserterCmds)
                        {
                            cmd.Execute(cmdArgs);
                        }
                    }
                }
                else if (m_isRequired)
                {
                    throw new ArgumentNullException(string.Format("Cannot find MCP Message element in following path [{0}]", m_pathChain.ToString()));
                }
            }
        }
        #endregion

        /// <summary>
        /// This is the same list AddBulkInsert appends to, so both ForEachFactory's AddRange and
        /// AddBulkInsert feed Execute.
        /// </summary>
        public List<ICommand> ChildBatchCmds
        {
            get { return m_inserterCmds; }
        }
    }
}
