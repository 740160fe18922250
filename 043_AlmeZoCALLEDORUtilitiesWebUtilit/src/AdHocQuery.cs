/*
 * Runs ad hoc query jobs through a pooled executor, either for the query UI or for reporting, and
 * stores saved query documents through CustomViewTable. The constructor creates only the pool that
 * matches its PoolType, and Execute later picks a pool by its own type argument. Before execution,
 * each query document in the job can be rewritten in a fixed order: subscription criteria are
 * added, the document is transformed with the UI metadata, and then system parameters are
 * appended. Scope and date subscription settings are per-instance state, set or cleared by the
 * Enable/Disable methods before a job runs. The pooled object drawn for a run is kept in a field
 * so that CancelJob can reach it while the job executes.
 */
using System;
using System.Collections.Generic;

using System.Diagnostics;
using log4net;
using System.Xml.Serialization;

using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.ObjectPooling;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.TMCM.Utilities.WebUtilities;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
	/// <summary>
	/// Chooses which shared pool serves a job; the constructor and Execute treat any value other
	/// than AdHocQueryUI as the report pool.
	/// </summary>
	public enum PoolType
	{
		AdHocQueryUI,		//For AdHoc Query UI
		ReportService		//For Reporting Service
	}

	public class AdHocQuery
	{

		#region Fields
		private static readonly ILog m_logger = LogManager.GetLogger(typeof(AdHocQuery));

		//AdHocQuery UI Using Pool
		private QueryPool				m_uiPool;
        //Report Service Using Pool
		private QueryPool				m_reportPool;
        //DB access
        IConnectionString               m_iConnStrReader;

        /// <summary>
        /// Scope subscription state; it stays set across jobs until DisableScopeSubscription clears
        /// it back to false and "".
        /// </summary>
        private bool                    m_EnableScopeSubscription;
        private string                  m_subscriptionKey="";

        /// <summary>
        /// Date subscription state; the two bounds become the pair value of a between-criterion on
        /// the view's time field.
        /// </summary>
        private bool                    m_EnableDateSubscription;
        private string                  m_dateFrom="";
        private string                  m_dateTo="";

		/// <summary>
		/// Holds the pooled object only while Execute is running a job, so CancelJob can reach it;
		/// it is null at all other times.
		/// </summary>
		private QueryPooledObject		m_pooledObj;
		private AdHocQueryConfigurationWrapper			m_configuration;

		#endregion

		#region Constructor
		/// <summary>
		/// Only one of m_uiPool and m_reportPool is assigned here, so an instance is meant to
		/// execute jobs only for the PoolType it was built with.
		/// </summary>
		public AdHocQuery(AdHocQueryConfigurationWrapper configuration, PoolType type)
		{
			if(type == PoolType.AdHocQueryUI)
				m_uiPool = QueryPool.GetUIPool(configuration);
			else
				m_reportPool = QueryPool.GetReportPool(configuration);
			
			//DB access
            m_iConnStrReader = configuration.GetConfiguration("Connection_String_Reader") as IConnectionString;
		    m_configuration = configuration;
		}
		#endregion

		#region Public Member
		/// <summary>
		/// These factory overloads only wrap QueryJobWrapper constructors; they don't touch pools
		/// or instance state.
		/// </summary>
		public static QueryJobWrapper CreateJob()
        {
            return new QueryJobWrapper();
        }
		
		public static QueryJobWrapper CreateJob(string jobId)
		{
			return new QueryJobWrapper(jobId);
		}
		
		public static QueryJobWrapper CreateJob(QueryJob job)
		{
			return new QueryJobWrapper(job);
		}

        /// <summary>
        /// Returns null when the pool yields no QueryPooledObject or when execution throws, because
        /// the exception is caught and only traced.
        /// </summary>
        private QueryResultReader Execute(QueryJobWrapper job, PoolType type, bool translate)
		{
			QueryResultReader ret = null;
			QueryPool pool;

         
			// The pool is chosen by this call's type argument rather than the constructor's, so
			// both must agree for a pool to exist here.
			if(type == PoolType.AdHocQueryUI)
				pool = m_uiPool;
			else
				pool = m_reportPool;
			
			// do metadata translaion
			if (translate)
			{
				// get ui metadata path from XML
				string metaPath = string.Empty;
				// The configuration is read twice; a missing or non-string value leaves metaPath
				// as string.Empty.
				if ((m_configuration.GetConfiguration("UI_Metadata_File_Path")) is string)
				{
					metaPath = m_configuration.GetConfiguration("UI_Metadata_File_Path") as string;
				}
			
				if (metaPath!=null)
				{
					UIMetaQuery meta = UIMetaQuery.LoadXml(metaPath);
					QueryDocTransformer trans = new QueryDocTransformer(meta);

					// The wrapper list is taken before QueryDocSet is cleared, so each document
					// can be rewritten and added back through AddQueryDoc in its original order.
					List<QueryDocWrapper> queryDocs = job.GetAllQueryDocWrapper();
					job.QueryJob.QueryDocSet.Clear();

					for (int i=0;i<queryDocs.Count;i++)
					{
						QueryDocWrapper orgDoc = null;
						// The type test also rejects null entries, so null documents are dropped
						// from the job rather than re-added.
						if(queryDocs[i] is QueryDocWrapper)
							orgDoc = queryDocs[i] ;
						if ( orgDoc != null) 
						{	
                            //第0步，增加system parameter，不需要翻译
                            orgDoc = addSubscriptionCriteria(orgDoc,meta);

                            //第一步，翻译Doc
                            if (m_EnableScopeSubscription)
                            {
                                // With scope subscription on, the subscription key is passed to
                                // the transformer as well as being added as a criterion in the
                                // step before.
                                orgDoc = trans.GetTransformedDocWithSubscrition(orgDoc, m_subscriptionKey);
                            }
                            else
                            {
                                orgDoc = trans.GetTransformedDoc(orgDoc);
                            }
                            //第三步，增加system parameter，不需要翻译
                            orgDoc = addSystemParameters(orgDoc,meta);
                            //翻译完成，加入JOB
							job.AddQueryDoc(orgDoc);
						}
					}
				}
			}

			try
			{
                // The drawn object is stored in the field rather than a local so that CancelJob,
                // called from elsewhere during execution, can cancel it.
                m_pooledObj = pool.Draw() as QueryPooledObject;
                if (m_pooledObj != null)
                    ret = m_pooledObj.Execute(job);
			}
			catch(Exception ex)
			{
				Trace.WriteLine(ex.Message);
			}
			finally
			{
				// The object is returned to the pool even when Execute throws, and the field is
				// reset so a later CancelJob reports that no job is running.
				if (m_pooledObj != null)
					pool.Return(m_pooledObj);
				m_pooledObj = null;
			}
			
			return ret;
		}

        /// <summary>
        /// Translated path: the job's documents are rewritten with metadata and subscription
        /// settings before execution.
        /// </summary>
        public QueryResultReader ExecuteJob(QueryJobWrapper job, PoolType type)
        {
            return Execute(job, type, true);
        }

        /// <summary>
        /// Runs the job's documents as they are, with no subscription criteria, transformation or
        /// system parameters added.
        /// </summary>
        public QueryResultReader DirectExecuteJob(QueryJobWrapper job, PoolType type)
        {
            return Execute(job, type, false);
        }

        /// <summary>
        /// The key set here is used by both addSubscriptionCriteria and the transformer on every
        /// later ExecuteJob call until it is disabled.
        /// </summary>
        public void EnableScopeSubscription(string subscriptionKey)
        {
            m_EnableScopeSubscription = true;
            m_subscriptionKey = subscriptionKey;
        }

        public void DisableScopeSubscription()
        {
            m_EnableScopeSubscription = false;
            m_subscriptionKey = "";
        }

        /// <summary>
        /// The dates are stored as given and passed unchanged as the two values of an
        /// OP_STR_BETWEEN criterion.
        /// </summary>
        public void EnableDateSubscription(string dateFrom, string dateTo)
        {
            m_EnableDateSubscription = true;
            m_dateFrom = dateFrom;
            m_dateTo = dateTo;
        }

        public void DisableDateSubscription()
        {
            m_EnableDateSubscription = false;
            m_dateFrom = "";
            m_dateTo = "";
        }

        /// <summary>
        /// This method only works for cancelling execution job, rather than draw waiting job
        /// </summary>
        /// <returns></returns>
		public bool CancelJob()
		{
            // m_pooledObj is non-null only between the draw and the finally block of Execute, so a
            // call outside that window returns false.
            if (m_pooledObj == null)
            {
                System.Diagnostics.Trace.WriteLine("There's no executing job.");
                return false;
            }
            m_pooledObj.Cancel();
            return true;
		}

		#region application related interface
		public static string GetQueryNameByID(string queryID, IConnectionString connStrReader)
        {
            return CustomViewTable.GetProfileNameByID(queryID, connStrReader);
        }

        #region Saved Query APIs
        /// <summary>
        /// Create a saved query document in DB, for current user only
        /// </summary>
        /// <param name="doc">Query document that will be saved</param>
        /// <returns>returns generated ID</returns>
        public static string CreateSavedQueryDoc(QueryDocWrapper doc, ResourceACLType type, IConnectionString connStrReader)
        {
            // Differs from CreateTempQueryDoc only in passing true rather than false to
            // InsertCustomView.
            return CustomViewTable.InsertCustomView(doc, true, type, connStrReader);
        }

        /// <summary>
        /// Create a temporary query document in DB
        /// </summary>
        /// <param name="doc">Query document that will be saved</param>
        /// <returns>returns generated ID</returns>
        public static string CreateTempQueryDoc(QueryDocWrapper doc, ResourceACLType type, IConnectionString connStrReader)
        {
            return CustomViewTable.InsertCustomView(doc, false, type, connStrReader);
        }

        /// <summary>
        /// Delete a saved query document in DB by gui
        /// </summary>
        /// <param name="guid">query document guid</param>
        /// <returns></returns>
        public static bool DeleteSavedQueryDoc(string user_guid, string guid, ResourceACLType type, IConnectionString connStrReader)
        {
            return CustomViewTable.DeleteCustomViewByGuid(user_guid, guid, type, connStrReader);
        }

        public static bool UpdateSavedQueryDoc(QueryDocWrapper doc, IConnectionString connStrReader)
        {
            return CustomViewTable.UpdateCustomView(doc, connStrReader);
        }

        /// <summary>
        /// ShareSavedQueryByGuid
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public static bool ShareSavedQueryByGuid(string user_guid, string guid, ResourceACLType type, IConnectionString connStrReader)
        {
            return CustomViewTable.ShareCustomViewByGuid(user_guid, guid, type, connStrReader);
        }

        /// <summary>
        /// UnShareSavedQueryByGuid
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public static bool UnShareSavedQueryByGuid(string user_guid, string guid, ResourceACLType type, IConnectionString connStrReader)
        {
            return CustomViewTable.UnShareCustomViewByGuid(user_guid, guid, type, connStrReader);
        }

        /// <summary>
        /// Load saved query document from DB by guid
        /// </summary>
        /// <param name="guid"></param>
        /// <returns>返回未翻译的doc</returns>
        public static QueryDocWrapper LoadUntranslatedSavedQueryDoc(string user_guid, string guid, IConnectionString connStrReader)
        {
            QueryDocWrapper docWrapper = CustomViewTable.GetUIUsedCustomViewByID(user_guid,guid, connStrReader);
            // A document loaded from storage is marked as not new; a null result from the lookup
            // is returned unchanged.
            if (docWrapper != null)
                docWrapper.NewInstace = false;
            return docWrapper;
        }
        #endregion Saved Query APIs
        #endregion application related interface
		
		#endregion //Public Member
		
		#region Private Member

        /// <summary>
        /// Returns -1 when the connection string, metadata path or schema path is missing or of the
        /// wrong type, or when any step throws. The document is only transformed here, without
        /// subscription criteria or system parameters, since the method is static and reads no
        /// instance state.
        /// </summary>
        public static int GetRecordCount(AdHocQueryConfigurationWrapper configuration, QueryDocWrapper docWrapper) 
        {
            m_logger.Debug("ENTER AdHocQuery::GetRecordCount>>>");
            int cnt = -1;

            String strUIMetaPath = null;
            String strXmlPath = null;
            IConnectionString iConnSting = null;

            if ((configuration.GetConfiguration("Connection_String_Reader")) is IConnectionString)
                iConnSting = configuration.GetConfiguration("Connection_String_Reader") as IConnectionString;
            if ((configuration.GetConfiguration("UI_Metadata_File_Path")) is string)
                strUIMetaPath = configuration.GetConfiguration("UI_Metadata_File_Path") as string;
            if ((configuration.GetConfiguration("XML_Schema_File_Path")) is string)
                strXmlPath = configuration.GetConfiguration("XML_Schema_File_Path") as string;

            if (iConnSting != null && strUIMetaPath!=null && strXmlPath!=null)
            {
                String strConnectionString = iConnSting.GetConnectionString();
                try
                {
                    UIMetaQuery meta = UIMetaQuery.LoadXml(strUIMetaPath);
                    QueryDocTransformer trans = new QueryDocTransformer(meta);
                    docWrapper = trans.GetTransformedDoc(docWrapper);

                    QueryCommandExecutor exe = new QueryCommandExecutor();
                    // The command text is built from the already-transformed document together
                    // with the connection string.
                    QueryCommand cmd = new TSQLQueryCommandCreator(strUIMetaPath, strXmlPath).GetQueryCommand(docWrapper, strConnectionString);
                    
                    m_logger.Debug("AdHocQuery::GetRecordCount QueryCommand = " + cmd.CommandText);

                    cnt = exe.GetRecordCount(cmd);
                }
                catch (Exception ex)
                {
                    m_logger.Error(ex.Message);
                }
            }
            m_logger.Debug("LEAVE AdHocQuery::GetRecordCount<<<");
            return cnt;
        }

        /// <summary>
        /// 增加system parameter和sid的逻辑，翻译前处理
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="uiMeta"></param>
        /// <returns></returns>
        private QueryDocWrapper addSystemParameters(QueryDocWrapper doc, UIMetaQuery uiMeta)
        {
            //增加system parameter和sid的逻辑
            Dictionary<string, string> sysParaDict = null;
            // Runs after the transformation step in Execute, so the names compared below are those
            // of the transformed document.
            uiMeta.GetAllParameter(doc.ViewID, out sysParaDict);
            // Each system parameter the metadata defines for the view is added unless the document
            // already has one with that name, so a value supplied by the caller is kept.
            foreach (KeyValuePair<string, string> pair in sysParaDict)
            {
                bool bExistPara = false;
                for (int i = 0; i < doc.ParameterClause.Count; i++)
                {
                    //如果外部指定了系统变量的值，那么不要去加新的
                    if (doc.ParameterClause[i].name == pair.Key)
                    {
                        bExistPara = true;
                        break;
                    }
                }
                if (bExistPara == false)
                {
                    // The metadata type string falls back to string_type unless it exactly names a
                    // FieldType member, because Enum.IsDefined with a string is case-sensitive.
                    FieldType ft = FieldType.string_type;
                    if (System.Enum.IsDefined(typeof(FieldType), pair.Value))
                        ft = (FieldType)System.Enum.Parse(typeof(FieldType), pair.Value);

                    // Example: an entry whose value is "user_type" and that is missing from the
                    // document is added with the document's UserGuid as its value; any other type
                    // is added with no value.
                    if (ft == FieldType.user_type)
                        doc.AddParameter(pair.Key, doc.UserGuid);
                    else
                        doc.AddParameter(pair.Key);
                }
            }

            return doc;
        }

        /// <summary>
        /// Runs before the transformation step, so both criteria are built on untranslated field
        /// ids taken from the metadata for the view.
        /// </summary>
        private QueryDocWrapper addSubscriptionCriteria(QueryDocWrapper doc, UIMetaQuery uiMeta)
        {
            //Add subscription scope criteria

            if (m_EnableScopeSubscription)
            {
                string fieldId = "";
                //Get scope fieldid
                fieldId = uiMeta.GetEntityKeyByViewID(doc.ViewID);

                // An empty entity key from the metadata means the view has no scope field, and no
                // scope criterion is added.
                if (fieldId != string.Empty)
                {
                    Criterion scopeCri = new Criterion();
                    scopeCri.FieldId = fieldId;
                    scopeCri.FieldType = FieldType.linkage_type.ToString();
                    scopeCri.OperatorID = "OP_ONE_OF";
                    scopeCri.SetValue(m_subscriptionKey);
                    scopeCri.MatchCondition = "AND";

                    // Log views mark the criterion as Scope and every other view type as General;
                    // the date criterion below uses the same rule.
                    switch (doc.ViewType)
                    {
                        case ViewType.LogView:
                            scopeCri.CriterionType = CriterionType.Scope.ToString();
                            break;
                        case ViewType.ConfigView:
                        default:
                            scopeCri.CriterionType = CriterionType.General.ToString();
                            break;
                    }

                    doc.AddCriterion(scopeCri);
                }
            }

            //Add subscription date period criteria

            if (m_EnableDateSubscription)
            {
                string fieldId = "";
                // An empty time key means the view has no date field, so the date period is
                // skipped for that view.
                fieldId = uiMeta.GetTimeKeyByViewID(doc.ViewID);

                if (fieldId != string.Empty)
                {
                    Criterion dateCri = new Criterion();
                    dateCri.FieldId = fieldId;
                    dateCri.FieldType = FieldType.date_type.ToString();
                    dateCri.OperatorID = "OP_STR_BETWEEN";
                    // The value is a two-element array, from first then to, matching the between
                    // operator.
                    dateCri.SetValue(new string[] { m_dateFrom,m_dateTo});
                    dateCri.MatchCondition = "AND";

                    switch (doc.ViewType)
                    {
                        case ViewType.LogView:
                            dateCri.CriterionType = CriterionType.Scope.ToString();
                            break;
                        case ViewType.ConfigView:
                        default:
                            dateCri.CriterionType = CriterionType.General.ToString();
                            break;
                    }

                    doc.AddCriterion(dateCri);
                }
            }
            return doc;
        }
		#endregion // Private member
	}


}
