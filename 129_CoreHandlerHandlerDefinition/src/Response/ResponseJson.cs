using Core.Common.CommonDefinition.Paramter;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Core.Handler.HandlerDefinition.Response
{
    /// <summary>
    /// Base for every result payload; each subclass fills its public properties and
    /// Serialize2String turns them into the JSON body, so a public property's name becomes its JSON
    /// key.
    /// </summary>
    public class ResponseJson
    {
        public string Serialize2String()
        {
            // Serializes the runtime type, so properties declared on subclasses are included, not
            // just the base members.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        ///  Convert Dictionary to certest type of Object and return
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dict"></param>
        /// <returns></returns>
        protected T GetObject<T>(Dictionary<string, object> dict, string currentClassName = null)
        {
            // Use reflection to create an instance of type T
            Type type = typeof(T);
            // T needs a public parameterless constructor, or Activator.CreateInstance throws.
            object newObject = Activator.CreateInstance(type);

            foreach (KeyValuePair<string, object> kvp in dict)
            {
                // Null values and nested ParmDictionary values are skipped, so nested records must
                // be mapped by separate calls and a missing value leaves the property at its
                // default.
                if (kvp.Value != null && kvp.Value.GetType() != typeof(ParmDictionary))
                {
                    // Keys match property names exactly and case-sensitively; keys with no
                    // matching property are ignored.
                    PropertyInfo obj = type.GetProperty(kvp.Key);

                    // SetValue throws when the value's type does not fit the property, for example
                    // a long value for an int property.
                    if (obj != null)
                        obj?.SetValue(newObject, kvp.Value);
                }
            }

            return (T)newObject;
        }

        /// <summary>
        ///  Convert Dictionary to current Class properties.
        /// </summary>
        /// <param name="parmDic"></param>
        protected void SetRootProperties(ParmDictionary parmDic)
        {
            Type type = GetType();

            // Unlike GetObject, null and nested values are not skipped, so every key naming a
            // property must hold a value of that property's type.
            foreach (string key in parmDic.Parms.Keys)
            {
                PropertyInfo obj = type.GetProperty(key);
                if (obj != null)
                {
                    obj.SetValue(this, parmDic.Parms[key], null);
                }
            }
        }
    }
}
