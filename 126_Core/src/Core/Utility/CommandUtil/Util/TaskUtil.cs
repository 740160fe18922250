/*
 * Produces a task GUID by asking the task DAO from SqlDaoFactory to generate one, and falls back
 * to a random Guid.NewGuid() when that call reports failure.
 */
using System;
using log4net;
using Core.Common.CommonDefinition.Entity;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.BaseUtil.SqlDao;
using Core.Common.CommonDefinition.Error;

namespace Core.Utility.CommandUtil.Util
{
    public class TaskUtil : ATaskUtil
    {
        /// <summary>
        /// The new modifier hides the base class's m_log, so code in this class logs through this
        /// logger.
        /// </summary>
        private new readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        override public Guid GenerateTaskGuid()
        {
            m_log.Debug(">>");

            Guid result = new Guid();

            // Generate taskId and get.
            using (Core.Utility.BaseUtil.SqlDao.Interface.ITaskDao sqlDao = SqlDaoFactory.CreateTaskDao())
            {
                if (CMEFErrorResult.IsFailed(sqlDao.GenerateTaskId(ref result)))
                {
                    result = Guid.NewGuid();
                }
            }

            return result;
        }
        
    }
}
