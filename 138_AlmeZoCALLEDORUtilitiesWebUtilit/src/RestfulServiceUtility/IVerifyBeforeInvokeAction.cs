namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
    /// <summary>
    /// api verification before app layer called
    /// </summary>
    public interface IVerifyBeforeInvokeAction
    {
        /// <summary>
        /// Receives the controller and action names. A false result means the check did not pass.
        /// </summary>
        bool VerifyPassed(string controller, string action);
    }
}
