/*
 * Base for the steps of a job chain. Each step keeps two delegates, one run after success and one
 * after failure. Invoke does the step's work and returns whatever the chosen delegate returns, so
 * a chain's outcome travels back through nested calls. Numeric actions from configuration either
 * point a delegate at the shared SuccessStep or FailureStep, which end the chain with true or
 * false, or leave it for CALLEDORJobStepCollection.ConnectJobSteps to link to the next step.
 */
using System;
using AlmeZo.CALLEDOR.Utilities.DB;
using System.Reflection;

namespace AlmeZo.CALLEDOR.JobEngine
{
    public abstract class CALLEDORJobStep : ITMCMJobStep
    {
        /// <summary>
        /// Leaves both delegates null; the two quit steps use this constructor and never call
        /// InvokeNextAction.
        /// </summary>
        public CALLEDORJobStep()
        {}

        /// <summary>
        /// Chains end by default: success runs SuccessStep (true) and failure runs FailureStep
        /// (false), until an action setting or ConnectJobSteps replaces them.
        /// </summary>
        public CALLEDORJobStep(CALLEDORJobStepCommand command)
        {
            m_command = command;
            m_onFailureAction = FailureStep.Invoke;
            m_onSuccessAction = SuccessStep.Invoke;
        }

        static public CALLEDORJobStep SuccessStep = new QuitAndReturnSuccess(null, null, null);
        static public CALLEDORJobStep FailureStep = new QuitAndReturnFailure(null, null, null);

        #region ITMCMJobStepCommand Members
        public int StepID
        {
            get { return m_stepID; }
            set { m_stepID = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        public CALLEDORJobStepAction OnSuccessAction
        {
            get { return m_successAction; }
            set { m_successAction = value; setAction(m_successAction, ref m_onSuccessAction); }
        }
        public CALLEDORJobStepAction OnFailureAction
        {
            get { return m_failedAction; }
            set { m_failedAction = value; setAction(m_failedAction, ref m_onFailureAction); }
        }

        /// <summary>
        /// Only the two quit actions reassign the delegate. Any other value, such as GotoNextStep,
        /// leaves it unchanged, so ConnectJobSteps must run after these properties are set.
        /// </summary>
        static void setAction(CALLEDORJobStepAction stepType, ref JobStepInvoker invoker)
        {
            switch(stepType)
            {
                case CALLEDORJobStepAction.QuitAndReturnSuccess:
                    invoker = new JobStepInvoker(SuccessStep.Invoke);
                    break;
                case CALLEDORJobStepAction.QuitAndReturnFailure:
                    invoker = new JobStepInvoker(FailureStep.Invoke);
                    break;
            }
        }

        public CALLEDORJobStepType JobStepType
        {
            get { return m_jobStepType; }
        }

        public CALLEDORJobStepCommand JobStepCommand
        {
            get { return m_command; }
        }

        public int SuccessExitCode
        {
            get { return m_success_exit_code; }
            set { m_success_exit_code = value; }
        }

        public JobStepInvoker OnFailure
        {
            get { return m_onFailureAction; }
            set { m_onFailureAction = value; }
        }
        public JobStepInvoker OnSuccess
        {
            get { return m_onSuccessAction; }
            set { m_onSuccessAction = value; }
        }


        /// <summary>
        /// A step's result is the result of the rest of its chain, so call depth grows by one for
        /// each linked step.
        /// </summary>
        protected bool InvokeNextAction(bool bRet, object state)
        {
            if (bRet)
                return m_onSuccessAction(state);

            return m_onFailureAction(state);
        }

        public abstract bool Invoke(object state);

        #endregion

        protected int m_stepID;


        protected string m_name = "";

        protected CALLEDORJobStepAction m_successAction;

        protected CALLEDORJobStepAction m_failedAction;

        protected JobStepInvoker m_onSuccessAction;

        protected JobStepInvoker m_onFailureAction;

        protected CALLEDORJobStepType m_jobStepType;

        protected CALLEDORJobStepCommand m_command;

        protected int m_success_exit_code;

        protected Type m_classType;

        protected MethodInfo m_methodInfo;

    }

    /// <summary>
    /// Ignores its arguments; Invoke always returns true and calls nothing further.
    /// </summary>
    class QuitAndReturnSuccess : CALLEDORJobStep
    {
        public QuitAndReturnSuccess(CALLEDORJobStepCommand command, Type type, MethodInfo method)
        {
            m_jobStepType = CALLEDORJobStepType.QuitAndReturnSuccess;
        }

        public override bool Invoke(object state)
        {
            return true;
        }
    }

    class QuitAndReturnFailure : CALLEDORJobStep
    {
        public QuitAndReturnFailure(CALLEDORJobStepCommand command, Type type, MethodInfo method)
        {
            m_jobStepType = CALLEDORJobStepType.QuitAndReturnFailure;
        }

        public override bool Invoke(object state)
        {
            return false;
        }
    }

}
