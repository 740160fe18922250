/*
 * Holds what a step runs: the command text, an optional DLL name, a timeout and the arguments for
 * the call.
 */
namespace AlmeZo.CALLEDOR.JobEngine
{
    public class CALLEDORJobStepCommand
    {
        string m_command;
        int m_iCmdTimeout;
        string m_strDllName;
        object[] m_parameters;
        public string DllName
        {
            get { return m_strDllName; }
            set { m_strDllName = value; }
        }
        public string Command
        {
            get { return m_command; }
            set { m_command = value; }
        }
        /// <summary>
        /// Only the XML loader sets this (30 seconds by default); jobs added in code leave it at 0.
        /// </summary>
        public int Timeout
        {
            get { return m_iCmdTimeout; }
            set { m_iCmdTimeout = value; }
        }
        public object[] Parameters
        {
            get { return m_parameters; }
            set { m_parameters = value; }
        }
    }
}
