// Written from its callers (CommandUtilFactory.CreateConfigUtil, 133 LoadDefaultConfigs, GetDefaultConfig
// in 126/128/131-135): the default settings of the Core parts, read from the DB (ConfigDao,
// sp_Config_GetDefaultConfig) once and kept; a setting not there gives the caller's default.
using System;
using System.Collections.Generic;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.BaseUtil.SqlDao;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;

namespace Core.Utility.CommandUtil.Util
{
    public class ConfigUtil : IConfigUtil
    {
        private static readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private static readonly ConfigUtil s_instance = new ConfigUtil();
        private Dictionary<Tuple<string, string>, ParmDictionary> m_configs = new Dictionary<Tuple<string, string>, ParmDictionary>();

        public static ConfigUtil GetInstance()
        {
            return s_instance;
        }

        public void LoadDefaultConfigs()
        {
            using (ConfigDao dao = new ConfigDao())
            {
                CMEFErrorCode err = dao.GetAllCEFConfig(out Dictionary<Tuple<string, string>, ParmDictionary> configs);
                if (CMEFErrorResult.IsFailed(err))
                {
                    m_log.Warn(string.Format("[statusCode]={0}; no default configs from DB", err));
                }
                m_configs = configs;
            }
        }

        public string GetDefaultConfig(string category, string key, string defaultValue)
        {
            ParmDictionary config;
            if (m_configs.TryGetValue(new Tuple<string, string>(category?.ToUpper(), key?.ToUpper()), out config))
            {
                return config.GetString("Value");
            }
            return defaultValue;
        }
    }
}
