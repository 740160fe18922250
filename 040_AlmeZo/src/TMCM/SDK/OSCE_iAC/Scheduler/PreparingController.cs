/*
 * Prepares scheduled deployment work. Start first reconciles the scheduler's stored server list
 * with the servers reported by ServerService, then starts a SendingController. Reconciliation
 * inserts newly seen servers, each with a deploy path derived from its registered name, and
 * deletes stored servers that are no longer reported. Separately, InsertPolicyFlag records a
 * policy/task flag and, only when that succeeds, reads the task's policy settings JSON and stores
 * the policy-to-rule links found there. All database work goes through the single SchedulerDao
 * created with the controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.OSCE_iAC.Error;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using log4net;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using System.Text.RegularExpressions;
using System.Diagnostics;
using AlmeZo.TMCM.SDK.OSCE_iAC.DataModels;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Scheduler
{
    public class PreparingController
    {
        /// <summary>
        /// One SchedulerDao per controller, shared by every method here.
        /// </summary>
        private SchedulerDao dao;
        private const string IAC_SERVER_CHANNEL = "/officescan_iac/console/rule/deploy";
        /// <summary>
        /// Matches "/officescan" with an optional trailing slash only at the very end of the
        /// string, so only a server name ending in that segment is rewritten.
        /// </summary>
        private const string OFFICESCAN_CHANNEL = @"/officescan(/)?$";
        private const string PRODUCT_TYPE = "15";
        private const string PROPERTY_ID = "11";

        private string CLASS_NAME = typeof(PreparingController).Name;
        private readonly ILog log = LogManager.GetLogger(CategoryRouting.LOG_NAME_OSCE_iAC);

        public PreparingController()
        {
            dao = new SchedulerDao();
        }

        /// <summary>
        /// Reconciles the server list before starting the sender; returns true whenever both calls
        /// return, since failures in them surface only as logs or exceptions.
        /// </summary>
        public bool Start()
        {
            this.ManagementServerList();
            this.SendDataToACServer();
            return true;
        }



        public void SendDataToACServer()
        {
            SendingController sendController = new SendingController();
            sendController.Start();
            log.DebugFormat("iAC => __{0}__: {1}: Leave", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Two-step write: if the flag insert fails, its code is returned unchanged and no
        /// relationship is built; on success, the result becomes the code returned by
        /// CreatePolicyRulesRelationship.
        /// </summary>
        public IacErrorCode InsertPolicyFlag(string policyGuid, string taskGuid)
        {
            string METHOD_NAME = System.Reflection.MethodInfo.GetCurrentMethod().Name;
            log.Debug(string.Format("iAC => __{0}__: {1}: policy guid={2}", CLASS_NAME, METHOD_NAME, policyGuid));
            log.Debug(string.Format("iAC => __{0}__: {1}: task guid={2}", CLASS_NAME, METHOD_NAME, taskGuid));
            IacErrorCode errorCode = dao.InsertPolicyFlag(policyGuid, taskGuid);
            log.Info(string.Format("iAC => __{0}__: {1}: InsertPolicyFlag return code: {2}", CLASS_NAME, METHOD_NAME, errorCode));
            if (IacErrorCode.SUCCESS == errorCode)
            {
                errorCode = CreatePolicyRulesRelationship(taskGuid);
                log.Debug(string.Format("iAC => __{0}__: {1}: PolicyRulesRelationship={2}", CLASS_NAME, METHOD_NAME, errorCode));
            }
            return errorCode;
        }

        /// <summary>
        /// Reconciles stored rows (key = DB id, value = server GUID) against the servers currently
        /// reported. Each reported server already stored is removed from the stored list, and each
        /// one not stored is queued for insert; whatever remains in the stored list afterwards was
        /// not reported and is deleted by DB id. Example: stored {1:A, 2:B} with A and C reported
        /// gives insert C and delete key 2.
        /// </summary>
        public void ManagementServerList()
        {
            List<KeyValuePair<int, string>> dbIacServerList;
            dao.QueryServerIdList(out dbIacServerList);

            ServerService serverService = new ServerService();
            var serverGuidList = serverService.GetServerGuidListByProductID(PRODUCT_TYPE, PROPERTY_ID, true);
            log.DebugFormat("iAC => __{0}__: {1}: server list={2}", CLASS_NAME, System.Reflection.MethodInfo.GetCurrentMethod().Name, string.Join(",", serverGuidList));
            List<TMCMServerEntity> serverInfoList = serverService.GetServerInfoByGuid(serverGuidList, false, false);
            // A size mismatch is only logged and reconciliation continues with whichever server
            // infos came back, so a stored server whose info is missing is deleted below.
            if (serverGuidList.Length != serverInfoList.Count)
            {
                log.ErrorFormat("iAC => __{0}__: {1}: server list size incorrect", CLASS_NAME, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
            List<ServerModel> insertIacServerList = new List<ServerModel>();
            foreach (var serverInfo in serverInfoList)
            {
                // List.Find returns default(KeyValuePair), with key 0 and a null value, when
                // nothing matches, and the next line treats that as "not stored".
                KeyValuePair<int, string> findItem = dbIacServerList.Find(x => x.Value == serverInfo.ServerID);
                if (findItem.Equals(default(KeyValuePair<int, string>)))
                {
                    string iacServerPath = serverInfo.ServerName;

                    Regex reg = new Regex(OFFICESCAN_CHANNEL);
                    // Replaces at most one match: for example, "host/officescan/" becomes
                    // "host/officescan_iac/console/rule/deploy", while a name without that
                    // trailing segment is stored unchanged.
                    iacServerPath = reg.Replace(iacServerPath, IAC_SERVER_CHANNEL, 1);

                    log.DebugFormat("iAC => __{0}__: {1}: iacServerPath={2}", CLASS_NAME, System.Reflection.MethodInfo.GetCurrentMethod().Name, iacServerPath);
                    insertIacServerList.Add(new ServerModel()
                    {
                        serverGuid = serverInfo.ServerID,
                        serverInfo = iacServerPath,
                        targetSession = 0,
                        failCounter = 0
                    });
                }
                else
                {
                    // Removing the match leaves only unreported servers in dbIacServerList for the
                    // delete loop.
                    dbIacServerList.Remove(findItem);
                }
            }

            // New servers are inserted in a single batch call, which is skipped when there are
            // none.
            if (insertIacServerList.Count > 0)
            {
                dao.InsertServerList(insertIacServerList);
            }


            foreach (KeyValuePair<int, string> deleteItem in dbIacServerList)
            {
                log.DebugFormat("iAC => __{0}__: {1}: delete server guid={2}", CLASS_NAME, System.Reflection.MethodInfo.GetCurrentMethod().Name, deleteItem.Value);
                dao.DeleteServerInfo(deleteItem.Key);
            }
        }

        /// <summary>
        /// Reads the task's policy GUID and settings JSON, joins every property name of
        /// data[0].settings.ruleMappings with commas, and stores that list against the policy.
        /// Example: ruleMappings {"r1":{...},"r2":{...}} yields "r1,r2". With no mappings nothing
        /// is inserted and the query's SUCCESS is returned; invalid settings JSON makes
        /// DeserializeObject throw instead of returning a code.
        /// </summary>
        public IacErrorCode CreatePolicyRulesRelationship(string taskGuid)
        {
            string METHOD_NAME = System.Reflection.MethodInfo.GetCurrentMethod().Name;
            string dataKeyword = "data", settingsKeyword = "settings", ruleMappingsKeyword = "ruleMappings";
            string policyGuid = "";
            string policySettings = "";
            string ruleListString = "";
            IacErrorCode error = dao.QueryPolicySettings(out policyGuid, out policySettings, taskGuid);
            // Needs a success code plus a non-empty GUID and settings; a successful query that
            // returns empty strings takes the else branch and returns that success code without
            // inserting anything.
            if (IacErrorCode.SUCCESS == error && "" != policyGuid && "" != policySettings)
            {
                //parse policySettings                
                JObject jsonPolicySettings = JsonConvert.DeserializeObject<JObject>(policySettings);
                this.log.Debug(string.Format("iAC => __{0}__: {1}: jsonPolicySettings=\n{2}", CLASS_NAME, METHOD_NAME, jsonPolicySettings.ToString()));
                // The null-conditional chain makes a missing data, first element, settings or
                // ruleMappings node skip collection instead of throwing.
                if (jsonPolicySettings[dataKeyword]?[0]?[settingsKeyword]?[ruleMappingsKeyword] != null)
                {
                    // The cast requires ruleMappings to be a JSON object; only its property names
                    // are collected, never their values.
                    foreach (var ruleObj in (JObject)jsonPolicySettings[dataKeyword][0][settingsKeyword][ruleMappingsKeyword])
                    {                        
                        var ruleGuid = ruleObj.Key;                        
                        if ("" == ruleListString)
                        {
                            ruleListString = ruleGuid;
                        }
                        else
                        {
                            ruleListString = ruleListString + "," + ruleGuid;
                        }                       
                    }
                }
                if ("" != ruleListString)
                {
                    this.log.Debug(string.Format("iAC => __{0}__: {1}: policyGuid={2}, ruleListString={3}", CLASS_NAME, METHOD_NAME, policyGuid, ruleListString));
                    // A failed insert is logged, and its code is returned to the caller.
                    error = this.dao.InsertPolicyRule(policyGuid, ruleListString);
                    if (IacErrorCode.SUCCESS != error)
                    {
                        this.log.Error(string.Format("iAC => __{0}__: {1}: InsertPolicyRule fail={2}", CLASS_NAME, METHOD_NAME, error));
                    }
                }
            }
            else
            {
                this.log.Error(string.Format("iAC => __{0}__: {1}: taskGuid={2}, QueryPolicySettings fail={3}", CLASS_NAME, METHOD_NAME, taskGuid, error));
            }

            return error;
        }
    }
}
