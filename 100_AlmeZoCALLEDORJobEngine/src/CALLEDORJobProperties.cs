/*
 * Step outcome actions and step kinds. JobStepFactory.Create builds steps only for Fuction and
 * StoredProcedure and throws for any other value.
 */
namespace AlmeZo.CALLEDOR.JobEngine
{
    public enum CALLEDORJobStepAction : int
    {
        GotoNextStep = 1,
        QuitAndReturnSuccess = 2,
        QuitAndReturnFailure = 3
    }

    public enum CALLEDORJobStepType : int
    {
        Fuction = 1,
        StoredProcedure = 2,
        QuitAndReturnSuccess = 10000,
        QuitAndReturnFailure = 10001
    }
}
