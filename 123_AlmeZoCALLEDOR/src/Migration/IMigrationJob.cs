using log4net;


namespace AlmeZo.CALLEDOR.Migration
{
    /// <summary>
    /// Contract for a single migration step run by the executor.
    /// </summary>
    public interface IMigrationJob
    {
        // Should be return a boolean value
        // false is represent the job is fail
        // true is represent the job is finish
        bool Run();
        /// <summary>
        /// Receives Run's result and decides whether later jobs continue.
        /// </summary>
        bool CanGoNext(bool bRunResult);
        Job GetJob();
    }
}
