using System;
using System.Collections.Generic;

using RenmeNo.Commons;
using RenmeNo.Enums;
using RenmeNo.Interfaces;
using RenmeNo.Modules;

namespace RenmeNo.Factories
{
    /// <summary>
    /// StartServicesFactory By enum wix Commands Install 
    /// </summary>
    public partial class StartServicesFactory : BaseFactoryLib, IActionInstall
    {
        /// <summary>
        /// Gets a value indicating whether StartServicesFactory.iExec
        /// </summary>
        public IExecCommand iExec { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="StartServicesFactory"/> class.
        /// </summary>
        /// <param name="log">Write logger</param>
        /// <param name="session">Session</param>
        /// <param name="iExec">IExecCommand</param>
        public StartServicesFactory(
            Action<LogLevelEx, string> log,
            Dictionary<string, string> session,
            IExecCommand iExec)
            : base(log, session)
        {
            // The constructor only stores the command wrapper it is given. It reads no session
            // value and makes no calls on the wrapper.
            this.iExec = iExec;
        }
    }
}
