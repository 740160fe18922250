/*
 * Parses command-line arguments of the form -key or -key=value into a dictionary, after checking
 * every argument against a list of allowed option names. GetOpts first rejects null inputs, then
 * validates all arguments through ValidateArgs, IsArgumentCorrect and GetKeyFromArgument. Only
 * after that does it split each argument into a key and a value. Any invalid argument aborts the
 * whole call with an exception before the map is filled.
 */
using System;
using System.Collections.Generic;

namespace InsertMergedTables
{
    public class CmdLineParser
    {
        private string[] m_args;
        private string[] m_options;
        /// <summary>
        /// Reused across calls: GetOpts clears and refills it and returns this same instance.
        /// </summary>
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
                Console.WriteLine("m_arg or m_option is null");
                throw new NullReferenceException();
            }

            if (!ValidateArgs())
            {
                Console.WriteLine("Invalid argument(s) exists");
                throw new ArgumentException("Invalid argument(s) exists");
            }

            m_optionsMap.Clear();
            foreach (string arg in m_args)
            {
                string key = String.Empty;
                string value = String.Empty;

                // Splits on the first '=' only, so the map key keeps its dashes and drops the '=',
                // while the value may itself contain '='. For example "-db=a=b" gives key "-db"
                // and value "a=b", and "-v" gives key "-v" with an empty value.
                if (arg.Contains("="))
                {
                    key = arg.Substring(0, arg.IndexOf('='));
                    value = arg.Substring(arg.IndexOf('=') + 1);
                }
                else
                {
                    key = arg;
                }

                // A repeated key makes Dictionary.Add throw ArgumentException.
                m_optionsMap.Add(key, value);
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
            string key = GetKeyFromArgument(arg);
            foreach (string opt in m_options)
            {
                if (opt == key)
                {
                    return true;
                }
            }

            Console.WriteLine("Invalid argument: " + key);
            return false;
        }

        private string GetKeyFromArgument(string arg)
        {
            if (!arg.Contains("-"))
            {
                throw new ArgumentException("The specified command does not contain \"-\"");
            }

            string result = arg;

            if (result.Contains("="))
            {
                if (!DoesKeyHaveValue(arg))
                {
                    throw new ArgumentException(string.Format("The value was not specified for \"{0}\"", result));
                }

                // The key being checked keeps its '=', so an option that takes a value must be
                // listed with a trailing '='. For example "-db=x" becomes "db=" once the dashes
                // are removed, while "-v" becomes "v".
                result = arg.Remove(arg.IndexOf('=') + 1);
            }

            return result.Replace("-", string.Empty);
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
