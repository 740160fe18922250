/*
 * Looks up the super user's GUID through AccountDao and passes back the DAO's result code.
 */
using System;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.BaseUtil.SqlDao;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using Newtonsoft.Json;

namespace Core.Utility.CommandUtil.Util
{
    public class AccountUtil : IAccountUtil
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        #region ============== IAccountUtil ==============

        public CMEFErrorCode GetSuperUserGuid(out string guid)
        {
            m_log.Debug(">>");

            guid = String.Empty;

            // FAIL is only a placeholder, since the DAO's return value replaces it. The using
            // block disposes of the DAO even if the call throws.
            CMEFErrorCode isOk = CMEFErrorCode.FAIL;
            using (AccountDao dao = new AccountDao())
            {
                isOk = dao.GetSuperUserGuid(out guid);
            }

            return isOk;
        }

        #endregion
    }
}
