/*
 * Step that calls a public method through reflection. GetAssemblyInfo resolves the type and method
 * from a command of the form Namespace::Class.Method, and the constructor keeps them with the
 * command's parameters. Each Invoke creates a fresh instance, calls the method and follows the
 * success or failure branch according to its bool result.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using AlmeZo.CALLEDOR.Utilities;

namespace AlmeZo.CALLEDOR.JobEngine
{
    class ClassFunctionStep : CALLEDORJobStep
    {
        static string[] sp_namespace = new string[] { ("::") };
        static string[] sp_function = new string[] { (".") };

        object[] m_parameters;
        public ClassFunctionStep(CALLEDORJobStepCommand command, Type type, MethodInfo method)
            : base(command)
        {
            if (command == null || type == null || method == null)
                throw new ArgumentNullException();

            m_jobStepType = JobEngine.CALLEDORJobStepType.Fuction;
            m_methodInfo = method;
            m_classType = type;
            m_parameters = command.Parameters;
        }

        public static void GetAssemblyInfo(Assembly assembly, CALLEDORJobStepCommand command, ref Type type, ref MethodInfo methodInfo)
        {
            string namespaze = string.Empty;
            string classname = string.Empty;
            string function = string.Empty;

            // The namespace part may contain dots, but the part after :: must split into exactly
            // one class and one method. "My.Jobs::Cleaner.Run" gives type My.Jobs.Cleaner and
            // method Run, while "My::Jobs.Cleaner.Run" throws.
            string[] commands = command.Command.Split(sp_namespace, StringSplitOptions.RemoveEmptyEntries);
            if (commands.Length != 2)
            {
                throw new ArgumentException("Invalid Arguments " + command);
            }
            namespaze = commands[0];
            string[] classAndFunction = commands[1].Split(sp_function, StringSplitOptions.RemoveEmptyEntries);
            if (classAndFunction.Length != 2)
            {
                throw new ArgumentException("Invalid Arguments " + command);
            }
            classname = classAndFunction[0];
            function = classAndFunction[1];

            type = assembly.GetType(namespaze + "." + classname);
            if (type == null)
            {
                throw new Exception("Unable to find " + namespaze + "." + classname + " in assembly: " + assembly.FullName);
            }

            // Looking a method up by name alone finds public methods only, and throws
            // AmbiguousMatchException if the name is overloaded.
            methodInfo = type.GetMethod(function);
            if (methodInfo == null)
            {
                throw new Exception("Unable to find method " + function + " in " + classname);
            }
        }

        public override bool Invoke(object state)
        {
            try
            {
                // The class needs a public parameterless constructor and the method must return
                // bool; anything else throws and is handled below.
                object classInstance = Activator.CreateInstance(m_classType);
                bool success = (bool)m_methodInfo.Invoke(classInstance, m_parameters);
                Logger.Instance.InfoFormat("Step \"{0}\" returns {1}", m_name, success ? "true" : "false");
                return InvokeNextAction(success, state);
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("Exception @ running step: {0} which calls {1}.{2}", m_classType.Name, m_methodInfo.Name, m_name);
                Logger.Instance.ErrorFormat("Reason: {0}", ex.ToString());
                // The next-step call sits inside the try, so an exception escaping a later step
                // also lands here and runs this step's failure branch.
                return InvokeNextAction(false, state);
            }
        }
    }
}
