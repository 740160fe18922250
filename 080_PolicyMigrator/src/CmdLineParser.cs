/*
 * Turns command-line arguments of the form --name or --name=value into a key/value map after
 * checking each name against an allowed list. GetOpts first validates every argument through
 * ValidateArgs, IsArgumentCorrect and GetKeyFromArgument, then splits each argument at its first
 * '='. The allowed list is matched against names with all hyphens removed and, for valued options,
 * with the '=' kept, so "--server=abc" must match an option entry "server=" while "--h" matches
 * "h".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PolicyMigrator
{
    public class CmdLineParser
    {
        private string[] m_args;
        private string[] m_options;
        private Dictionary<string, string> m_optionsMap = new Dictionary<string, string>();
        
        public CmdLineParser(string[] args, string[] options)
        {
            m_args = args;
            m_options = options;
        }

        public Dictionary<string, string> GetOpts()
        {
            if (m_args == null || m_options == null)
            {
                Logger.Instance.Error("m_arg or m_option is null");
                throw new NullReferenceException();
            }

            if (!ValidateArgs())
            {
                Logger.Instance.Error("Invalid argument(s) exists");
                throw new ArgumentException("The specified command is not valid. Type \"--h\" to see a full list of supported commands.");
            }

            // The map is a field reused across calls, so it is emptied here and the same instance
            // is returned; a second call rewrites a map an earlier caller may still hold.
            m_optionsMap.Clear();

            foreach (string arg in m_args)
            {
                string strKey = string.Empty;
                string strValue = string.Empty;

                // Only the first '=' splits: "--a=b=c" gives key "--a" and value "b=c". Keys keep
                // their hyphens, and a bare flag gets an empty value.
                if (arg.Contains("="))
                {
                    strKey = arg.Substring(0, arg.IndexOf('='));
                    strValue = arg.Substring(arg.IndexOf('=') + 1);
                }
                else
                {
                    strKey = arg;
                }

                // A repeated key makes Add throw ArgumentException.
                m_optionsMap.Add(strKey, strValue);
            }

            return m_optionsMap;
        }

        private bool ValidateArgs()
        {
            foreach (string arg in m_args)
            {
                if (!IsArgumentCorrect(arg))
                {
                    return false;
                }
            }

            return true;
        }

        private bool IsArgumentCorrect(string arg)
        {
            string strArg = GetKeyFromArgument(arg);
            
            foreach (string option in m_options)
            {
                if (option == strArg)
                {
                    return true;
                }
            }

            Logger.Instance.Debug("Invalid argument: " + strArg);
            return false;
        }

        private string GetKeyFromArgument(string arg)
        {
            // An argument with no "--" anywhere in it throws here, so GetOpts fails with this
            // exception rather than logging its own invalid-argument message.
            if (!arg.Contains("--"))
            {
                throw new ArgumentException("The specified command is not valid. Type \"--h\" to see a full list of supported commands.");
            }

            string strArg = arg;

            if (arg.Contains("="))
            {
                if (!DoesKeyHaveValue(arg))
                {
                    throw new ArgumentException(string.Format("The value was not specified for \"{0}\". Type \"--h\" to get more information about the command", strArg));
                }

                strArg = arg.Remove(arg.IndexOf('=') + 1);
            }

            return strArg.Replace("-", string.Empty);
        }

        private bool DoesKeyHaveValue(string arg)
        {
            if (arg.IndexOf('=') + 1 == arg.Length)
            {
                return false;
            }

            return true;
        }
    }
}
