/*
 * Thin pass-through over VariableDao for reading all variables, reading one by key and writing one
 * by key. Each call opens its own DAO in a using block, so the DAO is disposed before the error
 * code returns.
 */
using System.Collections.Generic;

using Core.Common.CommonDefinition.Error;
using Core.Utility.BaseUtil.SqlDao;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Common.CommonDefinition.Log;

namespace Core.Utility.CommandUtil.Util
{
    public class VariableUtil : IVariableUtil
    {
        #region Fields
        private readonly log4net.ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        #endregion



        #region IVariableUtil Members
        public CMEFErrorCode GetAllVariable(out Dictionary<string, string> variableDict)
        {
            m_log.Debug(">>");
            CMEFErrorCode errorCode;
            using (VariableDao variableDao = new VariableDao())
            {
                // The DAO assigns variableDict, and its error code is returned unchanged, so
                // callers must check that code before relying on the dictionary.
                errorCode = variableDao.GetAllVariable(out variableDict);
            }
            return errorCode;
        }

        public CMEFErrorCode GetValueByKey(string key, out string value)
        {
            m_log.Debug(">>");
            CMEFErrorCode errorCode;
            using (VariableDao variableDao = new VariableDao())
            {
                errorCode = variableDao.GetValueByKey(key, out value);
            }
            return errorCode;
        }

        public CMEFErrorCode SetValueByKey(string key, string value)
        {
            m_log.Debug(">>");
            CMEFErrorCode errorCode;
            using (VariableDao variableDao = new VariableDao())
            {
                // The write result is whatever the DAO reports. Nothing is cached here, so a
                // following GetValueByKey reads through a new DAO.
                errorCode = variableDao.SetValueByKey(key, value);
            }
            return errorCode;
        }

        #endregion
    }
}
