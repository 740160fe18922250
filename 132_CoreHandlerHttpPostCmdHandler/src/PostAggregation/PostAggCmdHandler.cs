/*
 * Runs a configurable chain of post-processing handlers over an API response. At construction it
 * loads a JSON config that maps upper-cased API names to ordered lists of handler class names and
 * stores it in m_handlerDictionary. ProcessCommand looks up the request URL in that map and
 * creates each listed handler type by reflection in this assembly. It calls each handler's public
 * Process method in order, passing a copy of the input parameters extended with the previous
 * handler's output. Only the final Response JSON is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Extensions;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpPostCmdHandler.Properties;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation
{
    public class PostAggCmdHandler
    {

        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        /// <summary>
        /// Used as both the file name next to the assembly and the suffix of the embedded resource
        /// name.
        /// </summary>
        private const string DEFAULT_CONFIG_FILE = "PostAggCmdHandler.json";
        private string m_jsonString = "";
        private string m_namespace = "";
        /// <summary>
        /// Keys are upper-cased API names, and values keep handler names in config order, which is
        /// also the order they run in.
        /// </summary>
        public Dictionary<string, List<string>> m_handlerDictionary = new Dictionary<string, List<string>>();


        public PostAggCmdHandler()
        {
            this.ReadAggregatorConfig("");
        }

        /// <summary>
        /// Config source order: the given path, or the default file in the assembly's folder when
        /// the path is empty; if that file does not exist, the embedded manifest resource; if that
        /// is absent too, the PostAggCmdHandler byte resource decoded as UTF-8. A non-empty path
        /// that does not exist falls back the same way. Non-BaseApiError failures become
        /// INITIAL_ERROR.
        /// </summary>
        public void ReadAggregatorConfig(string configFilePath)
        {

            try
            {
                // Handler names in the config are relative to this namespace. For example,
                // "Sub.Name" resolves to
                // "Core.Handler.HttpPostCmdHandler.PostAggregation.Sub.Name".
                this.m_namespace = this.GetType().Namespace + ".";
                string configFile = string.IsNullOrEmpty(configFilePath)
                    ? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + DEFAULT_CONFIG_FILE
                    : configFilePath;
                string embeddedResourceFile = this.GetType().Namespace + "." + DEFAULT_CONFIG_FILE;

                if (File.Exists(configFile))
                {
                    this.m_jsonString = File.ReadAllText(configFile);
                }
                else
                {
                    Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResourceFile);
                    if (stream != null)
                    {
                        StreamReader sr = new StreamReader(stream);
                        this.m_jsonString = sr.ReadToEnd();
                    }
                    else
                    {
                       this.m_jsonString = System.Text.Encoding.UTF8.GetString(Resources.PostAggCmdHandler);
                    }
                }

                PostCmdConfig config = JsonConvert.DeserializeObject<PostCmdConfig>(this.m_jsonString);
                this.SetPostCommandDictionary(config);
            }
            catch (BaseApiError)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.INITIAL_ERROR,"Initial PostAggregationCmdHandler error, failed to read config file" , e);
            }
        }

        /// <summary>
        /// Entries are appended to whatever the dictionary already holds, so two config entries
        /// whose names differ only in case are merged into one key, with handlers kept in order.
        /// </summary>
        private void SetPostCommandDictionary(PostCmdConfig config)
        {
            try
            {
                foreach (PostCmdHandler p in config.apis)
                {
                    string key = p.name.ToUpper();
                    foreach (string v in p.handlers)
                    {
                        // The key is created only when there is a handler to add, so an API with
                        // an empty handler list never gets a key and ProcessCommand treats it as
                        // unconfigured.
                        if (!this.m_handlerDictionary.ContainsKey(key))
                        {
                            this.m_handlerDictionary.Add(key, new List<string>());
                        }

                        this.m_handlerDictionary[key].Add(v);
                    }
                }

            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.INITIAL_ERROR,"Failed to create the config dictionary" , e);
            }
        }

        /// <summary>
        /// Returns a new dictionary holding only "Response". With no handlers configured for the
        /// URL, that is the original response unchanged; otherwise it is the Response produced by
        /// the last handler. BaseApiError passes through, and any other exception becomes
        /// UNKNOWN_ERROR.
        /// </summary>
        public ParmDictionary ProcessCommand(ParmDictionary parms)
        {
            this.m_log.Debug(">>");

            JObject resJOjb = new JObject();
            ParmDictionary resParms = new ParmDictionary();

            try
            {
                resJOjb = parms.GetJObject("Response");
                parms.GetTMCM_UserInfo("UserInfo");
                // Upper-casing matches the upper-cased config keys, so URL matching ignores case.
                string url = parms.GetString("URL").ToUpper();

                this.m_log.Debug(string.Format("url={0}, m_handlerDictionary.ContainsKey(url)={1}", url,
                    this.m_handlerDictionary.ContainsKey(url)));

                if (this.m_handlerDictionary.ContainsKey(url))
                {
                    foreach (string handler in this.m_handlerDictionary[url])
                    {
                        this.m_log.Debug(string.Format("Process decoration by api decorator ({0})",
                            this.m_namespace + handler));

                        // Each handler gets a fresh copy of the original parameters extended with
                        // the previous handler's output, so later handlers can see values placed
                        // by earlier ones without changing the caller's dictionary.
                        object[] cmdParms =
                        {
                            new ParmDictionary(parms).ExtendParmDictionary(resParms)
                        };
                        resParms = (ParmDictionary) this.HandleCommand(this.m_namespace + handler, cmdParms);
                        // The running response is replaced after every handler, so each handler's
                        // Response overrides the previous one.
                        resJOjb = resParms.GetJObject("Response");
                    }
                }

                resParms = new ParmDictionary().SetJObject("Response", resJOjb);
            }
            catch (BaseApiError)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.UNKNOWN_ERROR,
                    "Failed to handle responses", e);
            }

            return resParms;
        }

        /// <summary>
        /// Wraps the reflective call in the logger's TryCatchLogThrow helper.
        /// </summary>
        protected object HandleCommand(string handler , object[] parms)
        {
            return this.m_log.TryCatchLogThrow(() =>
            {
                return PostAggCmdHandler._HandleCommand(handler, parms);
            });
        }

        /// <summary>
        /// The type is looked up by full name in the executing assembly only, and it needs a public
        /// parameterless constructor for Activator.CreateInstance.
        /// </summary>
        private static object _HandleCommand(string handler, object[] parms)
        {
            // Get the type to use.
            Type myType =Assembly.GetExecutingAssembly().GetType(handler);
               object commandObj = Activator.CreateInstance(myType);
            // Invokes the public instance method named Process with the single dictionary argument
            // and returns whatever it returns.
            return myType.InvokeMember("Process", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, commandObj, parms);
        }


    }
}
