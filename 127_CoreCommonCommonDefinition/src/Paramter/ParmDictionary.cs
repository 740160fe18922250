using Core.Common.CommonDefinition.Entity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Common.CommonDefinition.Paramter
{

    /// <summary>
    /// This dictionary is used to save the get/set data of different types in order to preserve the type info.
    /// Keys are usually taken from ParmId, values are stored together with a type tag.
    /// </summary>
    public class ParmDictionary
    {
        /// <summary>
        /// Values keyed by parameter name. Each typed setter also records a type tag in m_parmType
        /// under the same key.
        /// </summary>
        MyDictionary<string, object> m_parm = new MyDictionary<string, object>();
        /// <summary>
        /// Type tags are only written here: none of the getters or other members in this class read
        /// them.
        /// </summary>
        MyDictionary<string, string> m_parmType = new MyDictionary<string, string>();

        /// <summary>
        /// Construct empty instance
        /// </summary>
        public ParmDictionary()
        {
        }
        /// <summary>
        /// Copy instance
        /// </summary>
        public ParmDictionary(ParmDictionary dict)
        {
            m_parm = new MyDictionary<string, object>();
            // Shallow copy: reference values such as JObject, lists and nested ParmDictionary are
            // shared with the source, so changing them is seen in both.
            foreach (KeyValuePair<string, object> entry in dict.Parms)
            {
                m_parm.Add(entry.Key, entry.Value);
            }
        }

        /// <summary>
        /// Return Parms
        /// </summary>
        public MyDictionary<string, object> Parms
        {
            get
            {
                return m_parm;
            }
        }

        /// <summary>
        /// Merge all entries of val into this dictionary, overwriting existing keys
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public ParmDictionary ExtendParmDictionary(ParmDictionary val)
        {
            foreach (KeyValuePair<string, object> entry in val.Parms)
            {
                m_parm[entry.Key] = entry.Value;
            }
            return this;
        }

        /// <summary>
        /// Builds a single-line "{k=v,...}" form for logging. For example, Name "a" and Count 3
        /// give "{Name=a,Count=3}".
        /// </summary>
        public override string ToString()
        {
            // JObject values are re-parsed so they print without line breaks. Other values use
            // their own ToString, so lists print as their type name.
            return "{" + String.Join(",", m_parm.Select(kv =>
                                           kv.Value is JObject
                                           ? kv.Key + "=" + JObject.Parse(kv.Value.ToString()).ToString(Newtonsoft.Json.Formatting.None)
                                           : kv.Key + "=" + kv.Value).ToArray()) + "}";
        }

        /// <summary>
        /// Determine whether exist a specific key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsKey(string key)
        {
            return m_parm.ContainsKey(key);
        }

        /// <summary>
        /// Set/Push a string type parameter, return ParmDictionary for chaining
        /// </summary>
        /// <param name="key">make parameter type be ParmId.Name</param>
        /// <param name="val"></param>
        /// <returns></returns>
        public ParmDictionary SetString(string key, string val)
        {
            m_parm[key] = val;
            m_parmType[key] = "String";
            return this;
        }

        /// <summary>
        /// Get a string type parameter with specific key
        /// </summary>
        /// <param name="key">make parameter type be ParmId.Name</param>
        public string GetString(string key)
        {
            return (string)m_parm[key];
        }


        /// <summary>
        /// Set/Push a JObject type parameter, return ParmDictionary for chaining
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public ParmDictionary SetJObject(string key, JObject val)
        {
            m_parm[key] = val;
            m_parmType[key] = "JObject";
            return this;
        }

        /// <summary>
        /// Get a JObject type parameter with specific key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public JObject GetJObject(string key)
        {
            return (JObject)m_parm[key];
        }

        /// <summary>
        /// Set/Push a JObject list type parameter, return ParmDictionary for chaining
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public ParmDictionary SetJObjectList(string key, List<JObject> val)
        {
            m_parm[key] = val;
            m_parmType[key] = "JObjectList";
            return this;
        }

        /// <summary>
        /// Get a JObject list type parameter with specific key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<JObject> GetJObjectList(string key)
        {
            return (List<JObject>)m_parm[key];
        }

        /// <summary>
        /// Set/Push a string list type parameter, return ParmDictionary for chaining
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public ParmDictionary SetStringList(string key, List<string> val)
        {
            m_parm[key] = val;
            m_parmType[key] = "StringList";
            return this;
        }

        /// <summary>
        /// Get a string list type parameter with specific key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<string> GetStringList(string key)
        {
            return (List<string>)m_parm[key];
        }

        /// <summary>
        /// Set/Push a int list type parameter, return ParmDictionary for chaining
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public ParmDictionary SetIntList(string key, List<int> val)
        {
            m_parm[key] = val;
            m_parmType[key] = "IntList";
            return this;
        }

        /// <summary>
        /// Get a int list type parameter with specific key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<int> GetIntList(string key)
        {
            return (List<int>)m_parm[key];
        }

        /// <summary>
        /// Set/Push a TMCM_UserInfo type parameter, return ParmDictionary for chaining
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public ParmDictionary SetTMCM_UserInfo(string key, TMCM_UserInfo val)
        {
            m_parm[key] = val;
            m_parmType[key] = "TMCM_UserInfo";
            return this;
        }

        /// <summary>
        /// Get a TMCM_UserInfo type parameter with specific key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public TMCM_UserInfo GetTMCM_UserInfo(string key)
        {
            return (TMCM_UserInfo)m_parm[key];
        }

        /// <summary>
        /// Set/Push a int type parameter, return ParmDictionary for chaining
        /// </summary>
        /// <param name="key">make parameter type be ParmId.Name</param>
        /// <param name="val"></param>
        /// <returns></returns>
        public ParmDictionary SetInt(string key, int val)
        {
            m_parm[key] = val;
            m_parmType[key] = "Int";
            return this;
        }

        /// <summary>
        /// Get a int type parameter with specific key
        /// </summary>
        /// <param name="key">make parameter type be ParmId.Name</param>
        public int GetInt(string key)
        {
            return (int)m_parm[key];
        }

        /// <summary>
        /// Set/Push a short type parameter, return ParmDictionary for chaining
        /// </summary>
        /// <param name="key">make parameter type be ParmId.Name</param>
        /// <param name="val"></param>
        /// <returns></returns>
        public ParmDictionary SetShort(string key, short val)
        {
            m_parm[key] = val;
            m_parmType[key] = "Short";
            return this;
        }

        /// <summary>
        /// Get a short type parameter with specific key
        /// </summary>
        /// <param name="key">make parameter type be ParmId.Name</param>
        public short GetShort(string key)
        {
            // Works only for a value stored as short. A boxed int holding a small number still
            // fails to unbox.
            return (short)m_parm[key];
        }

        /// <summary>
        /// Set/Push a long type parameter, return ParmDictionary for chaining
        /// </summary>
        /// <param name="key">make parameter type be ParmId.Name</param>
        /// <param name="val"></param>
        /// <returns></returns>
        public ParmDictionary SetLong(string key, long val)
        {
            m_parm[key] = val;
            m_parmType[key] = "Long";
            return this;
        }

        /// <summary>
        /// Get a long type parameter with specific key
        /// </summary>
        /// <param name="key">make parameter type be ParmId.Name</param>
        public long GetLong(string key)
        {
            // Works only for a value stored as long. A value stored with SetInt throws on
            // unboxing.
            return (long)m_parm[key];
        }

        /// <summary>
        /// Set/Push a long list type parameter, return ParmDictionary for chaining
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public ParmDictionary SetLongList(string key, List<long> val)
        {
            m_parm[key] = val;
            m_parmType[key] = "List<long>";
            return this;
        }

        /// <summary>
        /// Get a long list type parameter with specific key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<long> GetLongList(string key)
        {
            return (List<long>)m_parm[key];
        }

        /// <summary>
        /// Set/Push a bool type parameter, return ParmDictionary for chaining
        /// </summary>
        /// <param name="key">make parameter type be ParmId.Name</param>
        /// <param name="val"></param>
        /// <returns></returns>
        public ParmDictionary SetBool(string key, bool val)
        {
            m_parm[key] = val;
            m_parmType[key] = "Bool";
            return this;
        }

        /// <summary>
        /// Get a bool type parameter with specific key
        /// </summary>
        /// <param name="key">make parameter type be ParmId.Name</param>
        public bool GetBool(string key)
        {
            return (bool)m_parm[key];
        }

        /// <summary>
        /// Get a bool type parameter with specific key, or val if the key does not exist
        /// </summary>
        /// <param name="key">make parameter type be ParmId.Name</param>

        public bool TryGetBool(string key, bool val)
        {
            if (!m_parm.ContainsKey(key)) return val;

            return GetBool(key);
        }

        /// <summary>
        /// Set/Push a DateTime type parameter, return ParmDictionary for chaining
        /// </summary>
        /// <param name="key">make parameter type be ParmId.Name</param>
        /// <param name="val"></param>
        /// <returns></returns>
        public ParmDictionary SetDateTime(string key, DateTime val)
        {
            m_parm[key] = val;
            m_parmType[key] = "DateTime";
            return this;
        }

        /// <summary>
        /// Get a DateTime type parameter with specific key
        /// </summary>
        /// <param name="key">make parameter type be ParmId.Name</param>
        public DateTime GetDateTime(string key)
        {
            return (DateTime)m_parm[key];
        }

        /// <summary>
        /// For other they don't have setter/getter
        /// </summary>
        /// <param name="key">make parameter type be ParmId.Name</param>
        /// <param name="val"></param>
        public ParmDictionary Set(string key, object val)
        {
            m_parm[key] = val;
            m_parmType[key] = "";
            return this;
        }

        /// <summary>
        /// For other they don't have setter/getter
        /// </summary>
        /// <param name="key">make parameter type be ParmId.Name</param>
        public object Get(string key)
        {
            return m_parm[key];
        }

        /// <summary>
        /// Set/Push a type of ParmDictionary list parameter, return ParmDictionary for chaining
        /// </summary>
        /// <param name="key">make parameter type be ParmId.Name</param>
        /// <param name="val">list of ParmDictionary object</param>
        /// <returns></returns>
        public ParmDictionary SetParmDictionaryList(string key, List<ParmDictionary> val)
        {
            m_parm[key] = val;
            m_parmType[key] = "ParmDictionaryList";
            return this;
        }

        /// <summary>
        /// Get a type of ParmDictionary list parameter with specific key
        /// </summary>
        /// <param name="key">make parameter type be ParmId.Name</param>
        public List<ParmDictionary> GetParmDictionaryList(string key)
        {
            return (List<ParmDictionary>)m_parm[key];
        }

        /// <summary>
        /// Set/Push a type of ParmDictionary parameter, return ParmDictionary for chaining
        /// </summary>
        /// <param name="key">make parameter type be ParmId.Name</param>
        /// <param name="val">ParmDictionary object</param>
        /// <returns></returns>
        public ParmDictionary SetParmDictionary(string key, ParmDictionary val)
        {
            m_parm[key] = val;
            m_parmType[key] = "ParmDictionary";
            return this;
        }

        /// <summary>
        /// Get a type of ParmDictionary parameter with specific key
        /// </summary>
        /// <param name="key">make parameter type be ParmId.Name</param>
        public ParmDictionary GetParmDictionary(string key)
        {
            return (ParmDictionary)m_parm[key];
        }

        /// <summary>
        /// Set/Push TMCM server entity list, return ParmDictionary for chaining
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public ParmDictionary SetTMCMServerEntityList(string key, List<TMCMServerEntity> val)
        {
            m_parm[key] = val;
            m_parmType[key] = "TMCMServerEntityList";
            return this;
        }

        /// <summary>
        /// Get TMCM server entity list parameter with specific key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<TMCMServerEntity> GetTMCMServerEntityList(string key)
        {
            return (List<TMCMServerEntity>)m_parm[key];
        }

        /// <summary>
        /// Set/Push TMCM server entity, return ParmDictionary for chaining
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public ParmDictionary SetTMCMServerEntity(string key, TMCMServerEntity val)
        {
            m_parm[key] = val;
            m_parmType[key] = "TMCMServerEntity";
            return this;
        }

        /// <summary>
        /// Get TMCM server entity parameter with specific key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public TMCMServerEntity GetTMCMServerEntity(string key)
        {
            return (TMCMServerEntity)m_parm[key];
        }

        /// <summary>
        /// Set/Push a certain type of dictionary <string,object> parameter, return ParmDictionary for chaining
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public ParmDictionary SetDictionary<T>(string key, T val)
        {
            m_parm[key] = val;
            m_parmType[key] = "MyDictionary";
            return this;
        }

        /// <summary>
        /// Get a certain type of dictionary <string,object> parameter with specific key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public T GetDictionary<T>(string key)
        {
            return (T)m_parm[key];
        }

        /// <summary>
        /// Set/Push a dictionary<string,list<endpoint>> type parameter, return ParmDictionary for chaining
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public ParmDictionary SetTMCMEndpointEntityListDictionary(string key, MyDictionary<string, List<EndpointEntity>> val)
        {
            m_parm[key] = val;
            m_parmType[key] = "TMCMEndpointEntityListDictionary";
            return this;
        }

        /// <summary>
        /// Get a dictionary<string,list<endpoint>> type parameter with specific key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public MyDictionary<string, List<EndpointEntity>> GetTMCMEndpointEntityListDictionary(string key)
        {
            return (MyDictionary<string, List<EndpointEntity>>)m_parm[key];
        }

        /// <summary>
        /// Set/Push a dictionary<string,list<endpoint>> type parameter, return ParmDictionary for chaining
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public ParmDictionary SetTMCMEndpointInfoListDictionary(string key, MyDictionary<string, List<EndpointInfo>> val)
        {
            m_parm[key] = val;
            m_parmType[key] = "TMCMEndpointInfoListDictionary";
            return this;
        }

        /// <summary>
        /// Get a dictionary<string,list<endpoint>> type parameter with specific key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public MyDictionary<string, List<EndpointInfo>> GetTMCMEndpointInfoListDictionary(string key)
        {
            return (MyDictionary<string, List<EndpointInfo>>)m_parm[key];
        }


        /// <summary>
        /// Set/Push a dictionary<string,endpoint> type parameter, return ParmDictionary for chaining
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public ParmDictionary SetTMCMEndpointInfoDictionary(string key, MyDictionary<string, EndpointInfo> val)
        {
            m_parm[key] = val;
            m_parmType[key] = "TMCMEndpointInfoDictionary";
            return this;
        }

        /// <summary>
        /// Get a dictionary<string,endpoint> type parameter with specific key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public MyDictionary<string, EndpointInfo> GetTMCMEndpointInfoDictionary(string key)
        {
            return (MyDictionary<string, EndpointInfo>)m_parm[key];
        }


        /// <summary>
        /// Set/Push a dictionary<string,ParmDictionary> type parameter, return ParmDictionary for chaining
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public ParmDictionary SetParmDictionaryDictionary(string key, MyDictionary<string, ParmDictionary> val)
        {
            m_parm[key] = val;
            m_parmType[key] = "ParmDictionaryDictionary";
            return this;
        }

        /// <summary>
        /// Get a dictionary<string,ParmDictionary> type parameter with specific key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public MyDictionary<string, ParmDictionary> GetParmDictionaryDictionary(string key)
        {
            return (MyDictionary<string, ParmDictionary>)m_parm[key];
        }

        /// <summary>
        /// Determine if ParmDictionary is empty
        /// </summary>
        /// <returns></returns>
        public bool IsEmptyDictionary()
        {
            return m_parm.Count == 0;
        }
        ///////////////////////
        /// select record set
        ///////////////////////
        public ParmDictionary SetIntOrDefault(string key, object val, int defaultVal = -1)
        {
            int intValue = (Convert.IsDBNull(val)) ? defaultVal : Convert.ToInt32(val);
            SetInt(key, intValue);
            return this;
        }

        /// <summary>
        /// A null val is stored as null, not as defaultVal. A non-string value that is not DBNull
        /// throws InvalidCastException.
        /// </summary>
        public ParmDictionary SetStringOrDefault(string key, object val, string defaultVal = "N/A")
        {
            string strValue = (Convert.IsDBNull(val)) ? defaultVal : (string)val;
            SetString(key, strValue);
            return this;
        }

        /// <summary>
        /// DateTime has no default value for the parameter, so callers must always supply one. A
        /// null val throws on unboxing.
        /// </summary>
        public ParmDictionary SetDateTimeOrDefault(string key, object val, DateTime defaultVal)
        {
            DateTime strValue = (Convert.IsDBNull(val)) ? defaultVal : (DateTime)val;
            SetDateTime(key, strValue);
            return this;
        }
    }

}
