/*
 * Contracts for job steps and scheduling. CALLEDORSchedule implements ISubject and ITimer and
 * raises NotifyObserverHandler. JobStepInvoker has the same signature as ITMCMJobStep.Invoke, so
 * one step's Invoke can be assigned as another's OnSuccess or OnFailure.
 */
using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.CALLEDOR.JobEngine
{
    public interface IJobStepFactory
    {
        CALLEDORJobStep CreateClassFunctionStep(CALLEDORJobStepCommand command);
        CALLEDORJobStep CreateStoredProcedureStep(CALLEDORJobStepCommand command);
    }

    public interface ITMCMJob
    {
        bool Run();
    }

    public interface ITMCMJobStep
    {
        JobStepInvoker OnFailure { get; set; }
        JobStepInvoker OnSuccess { get; set; }
        bool Invoke(object state);
    }

    public interface ITimer
    {
        void Start();
        void Stop();
        void Restart(System.TimeSpan span);
    }

    public interface IObserver
    {
        void OnNotify(object sender);
    }

    public interface ISubject
    {
        void NotifyObserver(object sender);
    }

    public delegate void NotifyObserverHandler(object sender);
    public delegate bool JobStepInvoker(object state);
}
