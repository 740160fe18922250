/*
 * Job step that runs a stored procedure through the reflected executor method. The argument array
 * is fixed at construction. Each Invoke creates a fresh executor, calls the method, logs the
 * Boolean result and hands it to InvokeNextAction, which picks the follow-up.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;

namespace AlmeZo.CALLEDOR.JobEngine
{
    class StoredProcedureStep : CALLEDORJobStep
    {
        object[] m_parameters;

        public StoredProcedureStep(CALLEDORJobStepCommand command, Type type, MethodInfo method, AlmeZo.CALLEDOR.Utilities.DB.IConnectionPool connpool)
            : base(command)
        {
            if (command == null || type == null || method == null || connpool == null)
            {
                throw new ArgumentNullException();
            }

            m_jobStepType = CALLEDORJobStepType.StoredProcedure;
            m_classType = type;
            m_methodInfo = method;
            // Order must match the executor method's parameters: command text, pool, timeout.
            m_parameters = new object[3];
            m_parameters[0] = command.Command;
            m_parameters[1] = connpool;
            m_parameters[2] = command.Timeout;
        }

        public override bool Invoke(object state)
        {
            bool isSucess = false;
            //init the object
            object objstepClass = Activator.CreateInstance(m_classType);

            //invoke
            isSucess = (bool)m_methodInfo.Invoke(objstepClass, m_parameters);

            Logger.Instance.InfoFormat("Step \"{0}\" returns {1}", m_name, isSucess ? "true" : "false");

            return InvokeNextAction(isSucess, state);
        }
    }
}
