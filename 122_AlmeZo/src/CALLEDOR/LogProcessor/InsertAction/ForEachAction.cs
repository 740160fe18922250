/*
 * Runs a list of child commands once for each element of a repeated group in a parsed message,
 * found by following a slash-separated path of numeric element ids. Execute resolves the path
 * first. It then gives every element's group to every child command in turn. All calls share one
 * new OneByOneCommandArgs built from the caller's connection and a fresh ProcessingContext, so
 * local variables written in one iteration are visible in the next. After the loop, the
 * WhenExitLoop command runs once against the original message with that same context, so it can
 * read what the children accumulated.
 */
using System;
using System.Collections.Generic;

using AlmeZo.CALLEDOR.MCP;

namespace AlmeZo.CALLEDOR.LogProcessor.InsertAction
{
	public class ForEachAction : ICommand
	{

		readonly string			m_path;
		bool					m_required = false;
		readonly List<int>		m_pathChain = new List<int>();
		List<ICommand>			m_actions = new List<ICommand>();
		ICommand				m_exitLoopAction = NullAction.Instance;

		/// <summary>
		/// Each non-empty segment must parse as an Int32 or Int32.Parse throws; empty segments are
		/// dropped, so "/3//7/" gives the chain [3, 7].
		/// </summary>
		public ForEachAction(string path)
		{
			if (path == null)
				throw new ArgumentNullException();
			m_path = path;
			char[] delim = {'/'};
			string[] slfids = path.Split(delim, StringSplitOptions.RemoveEmptyEntries);
			foreach (string s in slfids)
				m_pathChain.Add(Int32.Parse(s));
		}

		public void AddAction(ICommand act)
		{
			if (act == null)
				throw new ArgumentNullException();
			m_actions.Add(act);
		}

		public ICommand WhenExitLoop
		{
			get { return m_exitLoopAction; }
			set { m_exitLoopAction = value; }
		}
		
		public void Execute(ICommandArgs args)
		{
			if (args == null)
				throw new ArgumentNullException();
			var state = (OneByOneCommandArgs)args.State;
			IMsgElementArray groups = this.getAllSpecifiedGroups(args.MCPMessage);
			var nextCommandArgs = new OneByOneCommandArgs(state.Connection, new ProcessingContext());
			for (int i = 0; i < groups.Count; ++i)
			{
				CommandArgs newArgs = new CommandArgs(args.MQMessage, groups[i].GetGroup(), nextCommandArgs);
				foreach (ICommand act in m_actions)
					act.Execute(newArgs);
			}
			// The exit command is skipped when no elements were found, including when an optional
			// path is missing.
			if (groups.Count > 0)
			{
				m_exitLoopAction.Execute(new CommandArgs(args.MQMessage, args.MCPMessage, nextCommandArgs));
			}
		}

		private IMsgElementArray getAllSpecifiedGroups(Message msg)
		{
			Message message = msg;
			for (int index = 0; (index < m_pathChain.Count - 1) && (message != null); ++index)
			{
				if (message.Elements.Contains(m_pathChain[index]))
				{
					message = message.Elements.GetById(m_pathChain[index]).GetGroup();
				}
				else
				{
					if (!m_required)
						return new NullMsgElements();
					throw new LogFieldNotFoundException("Required group " +
						m_path + " is not found in the log.");
				}
			}
			if (!message.Elements.Contains(m_pathChain[m_pathChain.Count - 1]))
			{
				if (m_required)
					throw new LogFieldNotFoundException("Required group " +
						m_path + " is not found in the log.");
				return new NullMsgElements();
			}
			return message.Elements.GetById(m_pathChain[m_pathChain.Count - 1]).GetElementArray();
		}

		public bool Required
		{
			get { return m_required; }
			set { m_required = value; }
		}

		public string Path
		{
			get { return m_path; }
		}
	}
}
