/*
 * Provides the shared machinery for response decorators. It collects candidate classes from a
 * namespace and reads a JSON config that maps API names to decorator type names. It then picks the
 * property decorators whose encoded JSON path exists in a response, and creates and runs any
 * decorator by type name through reflection. A subclass sets the prefix, postfix and config
 * fields, then calls GetDecorators and ReadDecoratorConfig in its constructor. After that, its
 * Process uses GetPropertyDecorators and DecorateProperty.
 */
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Error;
using Core.Utility.Decorator.Interface;
using Core.Utility.CommandUtil.Util;
using Core.Common.CommonDefinition.Extensions;

namespace Core.Utility.Decorator
{
    public class BaseDecorator
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly ReflectionUtil m_classLoadUtil = new ReflectionUtil();

        /// <summary>
        /// Filled by GetDecorators. GetPropertyDecorators matches its keys against the
        /// prefix/postfix pattern, treats its values as decorator names, and then empties it.
        /// </summary>
        private Dictionary<string, string> m_decorators = new Dictionary<string, string>();
        protected List<string> m_propertyDecorators = new List<string>();
        /// <summary>
        /// Keys are upper-cased API names from the config. Values are full type names (the
        /// namespace passed to ReadDecoratorConfig plus the configured name), kept in config order.
        /// </summary>
        protected Dictionary<string, List<string>> m_apiDecoratorDictionary = new Dictionary<string, List<string>>();

        private readonly DecoratorHelper helper = new DecoratorHelper();

        /// <summary>
        /// Marks a JSON path step inside a decorator class name, so the middle part
        /// DataVvVserverGuid stands for the path Data.serverGuid.
        /// </summary>
        protected string m_property_sep = "VvV";
        protected const string DEFAULT_JSON_SEP = ".";
        protected string m_deractorPrefix = "Ts";
        protected string m_deractorPostfix = "Decorator";

        protected const string DEFAULT_SUBNAMESPACE_API = "Api";
        protected const string DEFAULT_SUBNAMESPACE_PROPERTY = "Property";

        protected string m_config_file_name = "decoratorConfig.json";
        protected string m_config_file = "";

        public string PropertySep => m_property_sep;
        public string DefaultJsonSep => DEFAULT_JSON_SEP;
        public string DeractorPrefix => m_deractorPrefix;
        public string DeractorPostfix => m_deractorPostfix;

        /// <summary>
        /// The base version decorates nothing and returns an empty dictionary.
        /// </summary>
        public virtual ParmDictionary Process(ParmDictionary parms)
        {
            return new ParmDictionary();
        }

        protected void GetDecorators(Assembly assembly, string nameSpace, string subNamespace)
        {
            m_decorators = m_classLoadUtil.GetAllClassesInNamespace(assembly, nameSpace + "." + subNamespace);
        }

        /// <summary>
        /// Looks for the config in this order: a file on disk (the given path, or the file name
        /// beside the executing assembly when the path is null or empty), then an embedded resource
        /// named after the file, then the m_config_file text set by a subclass.
        /// </summary>
        protected void ReadDecoratorConfig(string configFilePath, string ns)
        {
            string fileContent = "";

            try
            {
                string localConfigPath = string.IsNullOrEmpty(configFilePath) ? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + m_config_file_name : configFilePath;
                string embedConfigPath = "Core.Utility.Decorator." + m_config_file_name;

                if (File.Exists(localConfigPath))
                {
                    // Load the config file from disk
                    fileContent = File.ReadAllText(localConfigPath);
                }
                else
                {
                    var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(embedConfigPath);
                    if (resourceStream != null)
                    {
                        // Load the embedded config file
                        using (var stream = new StreamReader(resourceStream))
                        {
                            fileContent = stream.ReadToEnd();
                        }
                    }
                    else
                    {
                        // Load the default config file
                        fileContent = m_config_file;
                    }
                }

                // If the content deserializes to null or has no apis list, SetDecoratorDictionary
                // throws its own BaseApiError, which the first catch rethrows unchanged. Other
                // failures, such as invalid JSON or an unreadable file, are wrapped together with
                // the original exception.
                DecoratorConfig config = Newtonsoft.Json.JsonConvert.DeserializeObject<DecoratorConfig>(fileContent);

                SetDecoratorDictionary(config, ns);
            }
            catch (BaseApiError)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.DECORATOR_CONFIG_FILE_READ_FAILURE, "Initial BaseDecorator error, failed to read config file.", e);
            }
        }

        protected void GetPropertyDecorators(JObject jsonObj, string decoratorPostfix)
        {
            m_log.Debug($">> [decoratorPostfix]={decoratorPostfix}");

            foreach (var decoratorClassName  in m_decorators.Keys)
            {
                Regex rule = new Regex(@"^" + m_deractorPrefix + @"\w*" + decoratorPostfix + "$", RegexOptions.IgnoreCase);

                // A class qualifies only when its key matches ^prefix\w*postfix$ ignoring case and
                // the path encoded in its value already exists. For example, the value
                // TsDataVvVserverGuidSRDecorator yields DataVvVserverGuid and is kept only if
                // jsonObj has Data.serverGuid.
                if (rule.IsMatch(decoratorClassName) && ParseJsonProperty(jsonObj, helper.GetDecoratedPropertyString(m_deractorPrefix, decoratorPostfix, m_decorators[decoratorClassName])))
                {
                    m_propertyDecorators.Add(m_decorators[decoratorClassName]);
                }
            }

            // Once the map is emptied, a later call has nothing to scan, so m_propertyDecorators
            // keeps only what earlier calls added.
            m_decorators.Clear();
        }

        /// <summary>
        /// Splits on the separator, dropping empty pieces, rejoins with dots, and reports whether
        /// SelectToken finds that path.
        /// </summary>
        protected bool ParseJsonProperty(JObject jsonObj, string propertyStr)
        {
            string[] sep = { m_property_sep };
            string[] pros = propertyStr.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            string path = string.Join(DEFAULT_JSON_SEP, pros);

            JToken val;

            return helper.GetJsonToken(path, jsonObj, out val);
        }

        protected object DecorateProperty(BaseDecorator decorator, string decoratorName, object[] parms)
        {
            return m_log.TryCatchLogThrow(() =>
            {
                return _DecorateProperty(decorator, decoratorName, parms);
            });
        }

        /// <summary>
        /// Resolves the name in the executing assembly and constructs it with the BaseDecorator as
        /// its only constructor argument. It then invokes the public instance Decorate with parms.
        /// An unknown name, no such constructor or no Decorate method makes this throw.
        /// </summary>
        private static object _DecorateProperty(BaseDecorator decorator, string decoratorName, object[] parms)
        {
            Type classType = Assembly.GetExecutingAssembly().GetType(decoratorName);
            object[] p = new object[] { decorator };
            object createInstance = Activator.CreateInstance(classType, p);
            return classType.InvokeMember("Decorate", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, createInstance, parms);
        }

        /// <summary>
        /// Upper-casing lets callers look up an upper-cased URL. Repeated entries for one name
        /// append to a single list, and an entry with an empty decorator list adds no key.
        /// </summary>
        private void SetDecoratorDictionary(DecoratorConfig config, string ns)
        {
            try
            {
                foreach (var item in config.apis)
                {
                    string apiKey = item.name.ToUpper();

                    foreach (var decorator in item.decorators)
                    {
                        if (!m_apiDecoratorDictionary.ContainsKey(apiKey))
                        {
                            m_apiDecoratorDictionary.Add(apiKey, new List<string>());
                        }

                        m_apiDecoratorDictionary[apiKey].Add(ns + decorator);
                    }
                }
            }
            catch (Exception e)
            {
                m_log.Error($"<< Exception={e}");
                throw new BaseApiError(CMEFErrorCode.DECORATOR_CONFIG_FILE_READ_FAILURE, "Failed to create the config dictionary.");
            }
        }
    }
}
