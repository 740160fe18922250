// Written from its callers (TaskUtil, CommandUtilFactory, 128's entry decorators): the base of the task-id helper.
using System;
using log4net;

namespace Core.Utility.CommandUtil.Util
{
    public abstract class ATaskUtil
    {
        protected readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        public abstract Guid GenerateTaskGuid();
    }
}
