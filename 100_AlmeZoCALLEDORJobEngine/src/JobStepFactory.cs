/*
 * Builds job steps from commands. The constructor resolves the stored-procedure executor,
 * DBExecutor in this namespace, and its Invoke method once from storedProcAssembly; every
 * stored-procedure step shares that type, that method and the connection pool. Function steps take
 * their assembly from command.DllName, using classStepAssembly when the name is null or empty and
 * the AssemblyFactory otherwise, and ClassFunctionStep.GetAssemblyInfo then finds the type and
 * method. Create dispatches on the step type.
 */
using System;
using System.Reflection;
using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.CALLEDOR.JobEngine
{
    public class JobStepFactory : IJobStepFactory
    {
        public const string CURRENT_NAMESPACE = "AlmeZo.CALLEDOR.JobEngine";
        public const string STOREDPROCEDURE_CLASS = "DBExecutor";
        public const string STOREDPROCEDURE_INVOKE_METHOD = "Invoke";

        private Assembly m_classStepAssembly;
        private Type m_SPClass;
        private MethodInfo m_SPMethodInfo;
        private IConnectionPool m_connPool;
        private AssemblyFactory m_assemblyFactory;

        //dependent on config file context
        public JobStepFactory(Assembly storedProcAssembly, Assembly classStepAssembly, IConnectionPool connPool)
        {
            if (storedProcAssembly == null || classStepAssembly == null || connPool == null)
            {
                throw new ArgumentNullException();
            }

            m_classStepAssembly = classStepAssembly;

            // A missing type leaves m_SPClass null, so GetMethod throws NullReferenceException
            // here; an overloaded Invoke makes GetMethod throw AmbiguousMatchException.
            m_SPClass = storedProcAssembly.GetType(CURRENT_NAMESPACE + "." + STOREDPROCEDURE_CLASS);
            m_SPMethodInfo = m_SPClass.GetMethod(STOREDPROCEDURE_INVOKE_METHOD);

            m_connPool = connPool;
            m_assemblyFactory = new AssemblyFactory();
        }

        public CALLEDORJobStep Create(CALLEDORJobStepType jobStepType, CALLEDORJobStepCommand command)
        {
            switch (jobStepType)
            {
                case CALLEDORJobStepType.Fuction:
                    return CreateClassFunctionStep(command);

                case CALLEDORJobStepType.StoredProcedure:
                    return CreateStoredProcedureStep(command);

                default:
                    // Only the two executable kinds are built; QuitAndReturnSuccess and
                    // QuitAndReturnFailure also land here.
                    throw new ArgumentOutOfRangeException("Unknown job type: " + (int)jobStepType + ". Check ScheduleJobSetting.xml.");
            }
        }

        public CALLEDORJobStep CreateClassFunctionStep(CALLEDORJobStepCommand command)
        {
            Type classType = null;
            MethodInfo methodInfo = null;
            Assembly curssembly = null;
            if (string.IsNullOrEmpty(command.DllName))
            {
                curssembly = m_classStepAssembly;
            }
            else
            {
                curssembly = m_assemblyFactory.GetAssembly(command.DllName);
            }

            // Fills classType and methodInfo through ref from the chosen assembly and the command.
            ClassFunctionStep.GetAssemblyInfo(curssembly, command, ref classType, ref methodInfo);

            return new ClassFunctionStep(command, classType, methodInfo);
        }

        public CALLEDORJobStep CreateStoredProcedureStep(CALLEDORJobStepCommand command)
        {
            return new StoredProcedureStep(command, m_SPClass, m_SPMethodInfo, m_connPool);
        }
    }
}
