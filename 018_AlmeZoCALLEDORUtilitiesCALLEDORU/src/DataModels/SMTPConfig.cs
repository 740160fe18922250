namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TwoFactorAuthUtility.DataModels
{
    /// <summary>
    /// Define a class for SMTP setting config
    /// </summary>
    public class SMTPConfig
    {
        /// <summary>
        /// Gets or sets the enable of SMTP setting
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the server address of SMTP setting
        /// </summary>
        public string ServerAddr { get; set; }

        /// <summary>
        /// Gets or sets the port of SMTP setting
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the sender of SMTP setting
        /// </summary>
        public string SenderMailAddress { get; set; }

        /// <summary>
        /// Gets or sets the ESMTP config
        /// </summary>
        public ESMTPConfig ESMTP { get; set; }
    }
}
