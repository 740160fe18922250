/*
 * Builds the query document for a drill-down from one log-search view to another.
 * GetDrilldownQueryDocForJump loads the user's saved source query into m_lastUIQuery. It then adds
 * criteria in four steps: the jump case's associated keys, the tokens of its additional-criteria
 * string, a product-scope filter on the destination view's entity key, and the view's default
 * sort. getLastCriterion reads m_lastUIQuery, so it finds nothing until the jump method has loaded
 * it. GetDrilldownQueryDocForWF builds nothing and only returns a query document already held in
 * the HTTP session.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility
{
    public class DrilldownQueryGenerator
    {
        private IConnectionString m_connStr;
        private JumpURLParam m_request;
        private UIMetaQuery m_uiMeta;
        /// <summary>
        /// Set only inside GetDrilldownQueryDocForJump and read by getLastCriterion and the
        /// product-scope step, so it stays null until that method has run.
        /// </summary>
        private QueryDocWrapper m_lastUIQuery;
        private CALLEDOR_MembershipUser m_user;
        private static readonly ILog m_log = LogManager.GetLogger(typeof(DrilldownQueryGenerator));
        /// <summary>
        /// Only stores the references; no metadata or database access happens until a
        /// GetDrilldownQueryDoc method is called.
        /// </summary>
        public DrilldownQueryGenerator(JumpURLParam request, UIMetaQuery uiMeta,
                                       CALLEDOR_MembershipUser user,
                                       IConnectionString connStr)
        {
            m_request = request;
            m_connStr = connStr;
            m_uiMeta = uiMeta;
            m_user = user;

        }

        public QueryDocWrapper GetDrilldownQueryDocForJump()
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: request.DestView= {1}, request.SrcDOCGUID={2}", MethodBase.GetCurrentMethod().Name, m_request.DestView, m_request.SrcDOCGUID);
            QueryDocWrapper queryDocument = new QueryDocWrapper();
            // The scope step below reads m_lastUIQuery directly, so a saved query that cannot be
            // loaded is logged and the method returns null.
            m_lastUIQuery = AdHocQuery.AdHocQuery.LoadUntranslatedSavedQueryDoc(m_user.UserGuid, m_request.SrcDOCGUID, m_connStr);
            if (m_lastUIQuery == null)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Can't load latest UI query doc from DB. srcDOCGUID={1}", MethodBase.GetCurrentMethod().Name, m_request.SrcDOCGUID);
                return null;
            }
            queryDocument.ViewID = m_request.DestView;
            // The metadata returns the view type as text that must match a ViewType member name;
            // Enum.Parse throws if it does not.
            queryDocument.ViewType = (ViewType)Enum.Parse(typeof(ViewType), m_uiMeta.GetViewType(queryDocument.ViewID));
            queryDocument.UserGuid = m_user.UserGuid;

            // The case is chosen by source view, field and value together with the destination
            // view, and its assKeyList and AdditionalCriteria drive the two loops below.
            Case jurlCase = m_uiMeta.GetJumpCase(m_request.SrcView, m_request.SrcField, m_request.SrcValue, m_request.DestView);

            // add associated key fields
            foreach (AssociatedKey assKey in jurlCase.assKeyList)
            {
                // add new field
                Criterion newCriterion = new Criterion();
                newCriterion.Guid = System.Guid.NewGuid().ToString();
                newCriterion.FieldId = assKey.DestKey;
                newCriterion.MatchCondition = "AND";
                List<string> listParams = new List<string>();
                // A field that has parameter names in the destination view becomes an entity
                // criterion, otherwise a data criterion; the scope step and
                // getAdditionalCriterionObj apply the same rule.
                m_uiMeta.GetParameterNames(newCriterion.FieldId, queryDocument.ViewID, ref listParams);
                if (listParams.Count != 0)
                {
                    newCriterion.CriterionType = CriterionType.ctEntity.ToString();
                }
                else
                {
                    newCriterion.CriterionType = CriterionType.ctData.ToString();
                }

                // determine value by source key type
                if (assKey.SrcKeyType == SrcKeyType.skTypeParam)
                {
                    // parameter : request.Criterias[assKey.SrcKey].Value
                    if (m_request.Criterias.ContainsKey(assKey.SrcKey))
                    {
                        // A date-wizard field yields a between operator, so the single request
                        // value is passed twice as both bounds, e.g. "X" becomes ["X", "X"].
                        newCriterion.OperatorID = this.getEqualOpIDByFieldID(newCriterion.FieldId);
                        if ("OP_STR_BETWEEN" == newCriterion.OperatorID)
                        {
                            newCriterion.SetValue(new string[] { m_request.Criterias[assKey.SrcKey].Value, m_request.Criterias[assKey.SrcKey].Value });
                        }
                        else
                        {
                            newCriterion.SetValue(m_request.Criterias[assKey.SrcKey].Value);
                        }                        
                        newCriterion.FieldType = "Text";

                        queryDocument.AddCriterion(newCriterion);
                    }
                }
                else
                {
                    // other key : get value from lastUIQuery
                    Criterion pair = this.getLastCriterion(assKey.SrcKey);

                    if (pair != null)
                    {
                        newCriterion.OperatorID = pair.OperatorID;
                        newCriterion.__Value = pair.__Value;
                        newCriterion.FieldType = pair.FieldType;

                        queryDocument.AddCriterion(newCriterion);
                    }
                    else
                    {
                        // The key is skipped after logging, so the drill-down query simply lacks
                        // that filter rather than failing.
                        m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Can't get last criterion. SrcKey={1}", MethodBase.GetCurrentMethod().Name, assKey.SrcKey);
                    }
                }
            }

            char[] delimiterChars = { ' ' };

            //----------------Why use split to set drillDownQueryWhereClause----------------
            // x = UIMeta.GetJumpCase(sourceView, sourceField, sourceValue, targetView);
            // where x.AdditionalCriteria is "field parameter AND field parameter"
            // split type can be field, parameter, AND
            string[] splits = jurlCase.AdditionalCriteria.Trim().Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

            // The first group is a bare triple joined with AND, and each later group is a
            // connector followed by a triple. With 8 tokens, i=0 uses tokens 0–2, i=3 uses 3–6,
            // and at i=7 the test 10<8 fails, so the loop stops. With fewer than 3 tokens neither
            // branch matches and nothing is added. Because splitting is on single spaces only, a
            // value cannot contain a space.
            for (int i = 0; i < splits.Length; )
            {
                if (i == 0 && i + 2 < splits.Length)
                {
                    queryDocument.AddCriterion(getAdditionalCriterionObj(splits[i], splits[i + 1], splits[i + 2], CriteriaMatchCondition.CMC_AND));
                    i = i + 3;
                }
                else if (i + 3 < splits.Length)
                {
                    // The connector token is upper-cased and must match a CriteriaMatchCondition
                    // member name, or Enum.Parse throws.
                    CriteriaMatchCondition match = (CriteriaMatchCondition)Enum.Parse(typeof(CriteriaMatchCondition), splits[i].ToUpper());
                    queryDocument.AddCriterion(getAdditionalCriterionObj(splits[i + 1], splits[i + 2], splits[i + 3], match));
                    i = i + 4;
                }
                else
                {
                    // ignore illegal trailing tokens
                    break;
                }
            }

            m_log.DebugFormat("__{0}__: {1}: m_lastUIQuery.QueryProductScope={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, m_lastUIQuery.QueryProductScope.ToString());
            // The destination query keeps the source query's product scope unchanged.
            queryDocument.QueryProductScope = m_lastUIQuery.QueryProductScope;

            // This step runs only when the destination view defines an entity key; otherwise no
            // scope criterion is added.
            string entityKeyName = m_uiMeta.GetEntityKeyByViewID(queryDocument.ViewID);
            if (!string.IsNullOrEmpty(entityKeyName))
            {
                m_log.DebugFormat("__{0}__: {1}: entityKeyName={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, entityKeyName);
                List<string> productScope = new List<string>();
                string previousUIQueryEntityKeyName = m_uiMeta.GetEntityKeyByViewID(m_lastUIQuery.ViewID);
                m_log.DebugFormat("__{0}__: {1}: previousUIQueryEntityKeyName={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, previousUIQueryEntityKeyName);
                // Only the first criterion on the source view's entity key is used. If none
                // exists, productScope stays empty and the criterion below is still added with an
                // empty value array.
                foreach (Criterion criteria in m_lastUIQuery.WhereClause)
                {
                    m_log.DebugFormat("__{0}__: {1}: previous UIQuery's criteria.DumpInformation={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, criteria.DumpInformation());
                    if (criteria.FieldId == previousUIQueryEntityKeyName)
                    {
                        productScope.AddRange(criteria.GetValues());
                        break;
                    }
                }
                m_log.DebugFormat("__{0}__: {1}: previous UIQuery's selectedProductScope={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, string.Join(",", productScope.ToArray()));
                Criterion crit = new Criterion();
                crit.Guid = System.Guid.NewGuid().ToString();
                crit.FieldId = entityKeyName;
                // A one-of operator carries every value of the source selection, e.g. two selected
                // products become a two-value list.
                crit.OperatorID = "OP_ONE_OF";
                crit.FieldType = m_uiMeta.GetFieldTypeByFieldId(crit.FieldId);
                crit.MatchCondition = "AND";
                crit.SetValue(productScope.ToArray());

                List<string> listParams = new List<string>();
                m_uiMeta.GetParameterNames(crit.FieldId, queryDocument.ViewID, ref listParams);
                if (listParams.Count != 0)
                {
                    crit.CriterionType = CriterionType.ctEntity.ToString();
                }
                else
                {
                    crit.CriterionType = CriterionType.ctData.ToString();
                }
                m_log.DebugFormat("__{0}__: {1}: crit.DumpInformation={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, crit.DumpInformation());
                queryDocument.AddCriterion(crit);
            }

            // set orderby
            string defaultSortKey = m_uiMeta.GetDefaultSortKeyByViewID(queryDocument.ViewID);
            string sortASC = m_uiMeta.GetDefaultSortASCByViewID(queryDocument.ViewID);
            // Descending is the default; only the exact string "1" from the metadata switches to
            // ascending.
            OrderByClauseType sortType = OrderByClauseType.ebDESC;

            if (sortASC == "1")
            {
                sortType = OrderByClauseType.ebASC;
            }

            // Without a sort key the document is still returned, just with no order-by item.
            if (defaultSortKey != String.Empty)
            {
                queryDocument.AddOrderByItem(defaultSortKey, sortType);
            }
            else
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Can't get default sort key from UIMeta.xml. ViewID={1}", MethodBase.GetCurrentMethod().Name, queryDocument.ViewID);
            }

            return queryDocument;
        }

        /// <summary>
        /// Used for widget drill-downs: nothing is built here, and null is returned when the
        /// session entry is missing or of another type.
        /// </summary>
        public QueryDocWrapper GetDrilldownQueryDocForWF()
        {
            QueryDocWrapper queryDocument = null;
            // The is-check covers both an absent entry and an entry of another type before the
            // cast.
            if (HttpContext.Current.Session["AdHocQuery_QueryDocument"] is QueryDocWrapper)
            {
                queryDocument = HttpContext.Current.Session["AdHocQuery_QueryDocument"] as QueryDocWrapper;
                m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: Get widget drilldown query document from session. ViewID={1}", MethodBase.GetCurrentMethod().Name, queryDocument.ViewID);
            }
            else
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Can't get widget drilldown query document from session. Session={1}", MethodBase.GetCurrentMethod().Name, "AdHocQuery_QueryDocument");
            }

            return queryDocument;
        }

        /// <summary>
        /// Builds one criterion from three tokens of the additional-criteria string. The value
        /// token is split on commas, e.g. "1,2" becomes ["1", "2"], and the field type is always
        /// "Text". Parameter names are looked up against m_request.DestView, which is the same view
        /// set as ViewID on the jump document.
        /// </summary>
        private Criterion getAdditionalCriterionObj(string field, string op, string value, CriteriaMatchCondition match)
        {
            Criterion crit = new Criterion();
            crit.Guid = System.Guid.NewGuid().ToString();
            crit.FieldId = field;
            crit.MatchCondition = match.ToString();
            List<string> listParams = new List<string>();
            m_uiMeta.GetParameterNames(crit.FieldId, m_request.DestView, ref listParams);
            if (listParams.Count != 0)
            {
                crit.CriterionType = CriterionType.ctEntity.ToString();
            }
            else
            {
                crit.CriterionType = CriterionType.ctData.ToString();
            }
            crit.OperatorID = op;
            crit.SetValue(value.Split(','));
            crit.FieldType = "Text";

            return crit;
        }

        /// <summary>
        /// Linear search that returns the first criterion with a matching FieldId; it returns null
        /// when no saved query is loaded or no field matches.
        /// </summary>
        private Criterion getLastCriterion(string crit_fieldID)
        {
            if (m_lastUIQuery != null)
            {
                foreach (Criterion criterion in m_lastUIQuery.WhereClause)
                {
                    if (criterion.FieldId == crit_fieldID)
                    {
                        return criterion;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Picks the equality operator for a field from its operator association. A date-wizard
        /// association yields OP_STR_BETWEEN whatever its list holds. Otherwise the result is
        /// OP_EQUAL if the association offers it, else OP_STR_EQUAL.
        /// </summary>
        private string getEqualOpIDByFieldID(string srcField)
        {
            string operatorAssociationID = m_uiMeta.GetOperatorAssociationIDByFieldID(srcField);
            List<OperatorInfo> operatorList = new List<OperatorInfo>();
            m_uiMeta.GetOperatorAssociationsByID(operatorAssociationID, out operatorList);
            if (operatorAssociationID == "OP_ASS_DATE_WIZARD")
            {
                return "OP_STR_BETWEEN";
            }

            foreach (OperatorInfo operatorInfo in operatorList)
            {
                if (operatorInfo.OperatorID == "OP_EQUAL")
                {
                    return "OP_EQUAL";
                }
            }

            return "OP_STR_EQUAL";
        }
    }
}
