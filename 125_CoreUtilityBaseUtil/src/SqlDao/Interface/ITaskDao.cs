// Written from its callers: the public methods of TaskDao, as SqlDaoFactory hands it out (replaceable in tests).
using System;
using System.Data;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Error;
using log4net;

namespace Core.Utility.BaseUtil.SqlDao.Interface
{
    public interface ITaskDao : IDisposable
    {
        CMEFErrorCode GenerateTaskId(ref Guid taskId);
    }
}
