namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TwoFactorAuthUtility.DataModels
{
    /// <summary>
    /// Define a class for ESMTP config
    /// </summary>
    public class ESMTPConfig
    {
        /// <summary>
        /// Gets or sets the enable of SMTP setting
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the user name of ESMTP setting
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password of ESMTP setting
        /// </summary>
        public string Password { get; set; }
    }
}
