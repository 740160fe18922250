/*
 * Builds the query document that moves the user from one ad hoc query view to another ("JUMP") for
 * a clicked cell. The caller fills JumpInfoParameters, a keyed bag. JumpQueryGenerator reads seven
 * keys from it once, in its constructor, and keeps them in fields. GetJumpQueryDoc then asks the
 * UI metadata for the jump case that matches the source view, source field, clicked value and
 * destination view. It turns that case into criteria: associated keys bound to the source row or
 * to the last UI query, extra criteria parsed from the case's text, and a node GUID constraint on
 * the destination's entity key field when no other criterion sets that field.
 */
using System;
using System.Collections.Generic;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.TMCM.Utilities.WebUtilities;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    /// <summary>
    /// Holds the named inputs that JumpQueryGenerator reads. Values are stored as object and cast
    /// by the reader, so each key must hold the type that reader expects.
    /// </summary>
    public class JumpInfoParameters
    {
        /// <summary>
        /// Keys use the default string comparer, so they are case-sensitive.
        /// </summary>
        Dictionary<string, object> m_keyValuePair;
        public JumpInfoParameters()
        {
            m_keyValuePair = new Dictionary<string, object>();
        }

        /// <summary>
        /// Valid keys.
        /// 1.Source_View_Id
        /// 2.Source_Field_Id
        /// 3.Destination_View_Id
        /// 4.Source_Data_Row
        /// 5.UI_Metadata_File
        /// 6.Last_UI_Query
        /// 7.Interface_Connection_String
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public object GetConfiguration(string key)
        {
            // A missing key and a key stored with a null value both return null, so callers cannot
            // tell the two apart.
            if (m_keyValuePair.ContainsKey(key))
            {
                return m_keyValuePair[key];
            }
            else
            {
                return null;
            }
        }

        public void SetConfiguration(string key, object value)
        {
            // An existing key is overwritten rather than rejected, so setting the same key twice
            // keeps the last value.
            if (m_keyValuePair.ContainsKey(key))
            {
                m_keyValuePair[key] = value;
            }
            else
            {
                m_keyValuePair.Add(key, value);
            }
        }      
    }

    /// <summary>
    /// This class is implemented for user who wants to use to perform JUMP feature.
    /// </summary>
    public class JumpQueryGenerator
    {
        private string m_srcViewId;
        private string m_srcFieldId;
        private string m_destViewId;
        /// <summary>
        /// Maps each field id of the source row to its value. It must contain the source field id
        /// itself, because GetJumpQueryDoc indexes that entry directly.
        /// </summary>
        private Dictionary<string, object> m_jumpMap;
        private IConnectionString m_connStr;
        private UIMetaQuery m_uiMeta;
        /// <summary>
        /// The query the user ran before jumping. It supplies the user GUID and the criteria copied
        /// for keys that are not field-bound.
        /// </summary>
        private QueryDocWrapper m_lastUIQuery;

        /// <summary>
        /// This method will follow UI query doc to bind field against its value when generating jump query doc.
        /// Using Last_UI_Query is used for; 
        /// 1.get UserGUID, need for permission checking.
        /// 2.get value of constraint field.
        /// </summary>
        /// <param name="parameters"></param>
        public JumpQueryGenerator(JumpInfoParameters parameters)
        {
            // Each cast turns a missing key into null, but throws InvalidCastException when a key
            // holds a value of another type.
            m_srcViewId = (string)parameters.GetConfiguration("Source_View_Id");
            m_srcFieldId = (string)parameters.GetConfiguration("Source_Field_Id");
            m_destViewId = (string)parameters.GetConfiguration("Destination_View_Id");
            m_jumpMap = (Dictionary<string, object>)parameters.GetConfiguration("Source_Data_Row");
            m_uiMeta = (UIMetaQuery)parameters.GetConfiguration("UI_Metadata_File");
            m_lastUIQuery = (QueryDocWrapper)parameters.GetConfiguration("Last_UI_Query");
            m_connStr = (IConnectionString)parameters.GetConfiguration("Interface_Connection_String");

            // The connection string is not part of this check. It is used only when
            // GetJumpQueryDoc adds the entity key constraint.
            if (m_destViewId == null || m_jumpMap == null || m_srcFieldId == null
                || m_srcViewId == null || m_uiMeta == null || m_lastUIQuery == null)
            {
                throw new AdHocQueryException("JumpInfoParameters error: parameter is null.");
            }
        }

        /// <summary>
        /// Generate a JUMP doc basing on parameters.
        /// </summary>
        /// <returns></returns>
        public QueryDocWrapper GetJumpQueryDoc()
        {
            // A new document is created on each call, so repeated calls give independent documents
            // with fresh criterion GUIDs.
            QueryDocWrapper jumpQueryDoc = new QueryDocWrapper();
            jumpQueryDoc.ViewID = m_destViewId;
            // Enum.Parse is case-sensitive here and throws ArgumentException if the view type text
            // from the metadata is not a ViewType name.
            jumpQueryDoc.ViewType = (ViewType)Enum.Parse(typeof(ViewType), m_uiMeta.GetViewType(jumpQueryDoc.ViewID));
            jumpQueryDoc.Name = "JumpQueryDoc";

            // The user is carried over unchanged from the last query.
            jumpQueryDoc.UserGuid = m_lastUIQuery.UserGuid;

            // The clicked value is read from the source row by the source field id. A row without
            // that key throws KeyNotFoundException.
            Case currentCase = m_uiMeta.GetJumpCase(m_srcViewId, m_srcFieldId, m_jumpMap[m_srcFieldId].ToString(), m_destViewId);

            // Field constraint and normal constraint.
            foreach (AssociatedKey assKey in currentCase.assKeyList)
            {
                Criterion criterion = new Criterion();
                criterion.Guid = Guid.NewGuid().ToString();
                criterion.FieldId = assKey.DestKey;
                // Criteria built from associated keys are always joined with AND.
                criterion.MatchCondition = "AND";

                // Check whether the constraint has system parameter.                    
                List<string> parameters = new List<string>();
                // A field with any system parameter names in the destination view becomes a
                // Parameter criterion, otherwise a Custom one. The same test is repeated for the
                // additional and entity key criteria.
                m_uiMeta.GetParameterNames(criterion.FieldId, jumpQueryDoc.ViewID, out parameters);
                if (parameters.Count != 0)
                {
                    criterion.CriterionType = CriterionType.Parameter.ToString();
                }
                else
                {
                    criterion.CriterionType = CriterionType.Custom.ToString();
                }

                if (assKey.SrcKeyType == SrcKeyType.Field)
                {
                    // Field keys take their value straight from the source row. If the row lacks
                    // the source key, the criterion is skipped rather than added empty.
                    if (m_jumpMap.ContainsKey(assKey.SrcKey))
                    {
                        // The equality operator depends on the destination field's operator set,
                        // and the value is always sent as text.
                        criterion.OperatorID = getEqualOpIDByFieldID(criterion.FieldId);
                        criterion.SetValue(m_jumpMap[assKey.SrcKey].ToString());
                        criterion.FieldType = "Text";

                        jumpQueryDoc.AddCriterion(criterion);
                    }
                }
                else
                {
                    // Copy encoded string and field type value from original query                    
                    Criterion lastCriterion = getLastCriterion(assKey.SrcKey);
                    // Keys of any other source type copy the operator, encoded value and field
                    // type from the last query's first criterion on that field. If there is no
                    // such criterion, nothing is added.
                    if (lastCriterion != null)
                    {
                        criterion.OperatorID = lastCriterion.OperatorID;
                        criterion.encodedValue = lastCriterion.encodedValue;
                        criterion.FieldType = lastCriterion.FieldType;

                        jumpQueryDoc.AddCriterion(criterion);
                    }
                }
            }

            // Additional constraint.
            #region Additional contraint
            // such as <Criteria Additional="result_inventory FILE_SHA1 OP_LIKE D021E41E88E51E008F25319B75F19B720E57D387"/>
            // for ConfidentialDataList of dlpLog5 contain FILE_SHA1.
            char[] delimiter = { ' ' };
            // Empty additional text gives no tokens, and the loop below then adds nothing.
            string[] tokens = currentCase.AdditionalCriteria.Trim().Split(delimiter, StringSplitOptions.RemoveEmptyEntries);

            {
                // Tokens are read in groups. The first three are field, operator and value, joined
                // with AND; each later group of four starts with a match word. For "f1 OP_EQUAL
                // a,b OR f2 OP_LIKE x", i goes 0, 3, 7 and adds f1 with AND and f2 with OR.
                // Trailing tokens too few for a whole group end the loop.
                for (int i = 0; i < tokens.Length; )
                {
                    if (i == 0 && (i + 2) < tokens.Length)
                    {
                        //field1 OperatorID value
                        jumpQueryDoc.AddCriterion(getAdditionalCriterionObj(tokens[i], tokens[i + 1], tokens[i + 2], CriteriaMatchCondition.AND));
                        i += 3;
                    }
                    else if ((i + 3) < tokens.Length)
                    {
                        //AND field1 OperatorID value
                        CriteriaMatchCondition match_op = (CriteriaMatchCondition)Enum.Parse(typeof(CriteriaMatchCondition), tokens[i].ToUpper());
                        jumpQueryDoc.AddCriterion(getAdditionalCriterionObj(tokens[i + 1], tokens[i + 2], tokens[i + 3], match_op));
                        i += 4;
                    }
                    else
                    {
                        break;
                    }
                }

                //
                // To add node GUID constraint if data source of query view has entity id field
                // since V5.0
                //
                string entityIdFieldId = m_uiMeta.GetEntityKeyByViewID(jumpQueryDoc.ViewID);
                // This step runs only when the destination view's metadata names an entity key
                // field.
                if (entityIdFieldId != null && entityIdFieldId != string.Empty)
                {
                    // Check whether we have set entity Id constraint in previous logic.
                    bool bContainsEntityIdField = false;
                    // Any earlier criterion on that field, from an associated key or from the
                    // additional text, stops the node GUID constraint from being added.
                    foreach (Criterion crit in jumpQueryDoc.WhereClause)
                    {
                        if (crit.FieldId == entityIdFieldId)
                        {
                            bContainsEntityIdField = true;
                            break;
                        }
                    }
                    if (bContainsEntityIdField == false)
                    {
                        //
                        // Add entity Id constraint into query
                        //
                        String[] nodeGuidList = {StoreProcedures.sp_ACL_DM_QueryNodeGuidByNodeType(SystemNodeType.Directory, m_connStr)};

                        Criterion criterion = new Criterion();
                        criterion.Guid = Guid.NewGuid().ToString();
                        criterion.FieldId = entityIdFieldId;
                        criterion.OperatorID = "OP_ONE_OF";
                        // Unlike the other criteria, this one takes its field type from the
                        // metadata instead of using "Text".
                        criterion.FieldType = m_uiMeta.GetFieldTypeByFieldId(criterion.FieldId);
                        criterion.MatchCondition = "AND";
                        criterion.SetValue(nodeGuidList);

                        // Check whether the constraint has system parameter.                    
                        List<string> parameters = new List<string>();
                        m_uiMeta.GetParameterNames(criterion.FieldId, jumpQueryDoc.ViewID, out parameters);
                        if (parameters.Count != 0)
                        {
                            criterion.CriterionType = CriterionType.Parameter.ToString();
                        }
                        else
                        {
                            criterion.CriterionType = CriterionType.Custom.ToString();
                        }
                        jumpQueryDoc.AddCriterion(criterion);
                    }
                }
                #endregion
                return jumpQueryDoc;
            }
        }

        /// <summary>
        /// Builds one additional criterion. The value is split on commas, so "a,b" gives two
        /// values, and the parameter test is made against the destination view.
        /// </summary>
        private Criterion getAdditionalCriterionObj(string field, string op, string value, CriteriaMatchCondition match)
        {
            Criterion criterion = new Criterion();
            criterion.Guid = Guid.NewGuid().ToString();
            criterion.FieldId = field;
            criterion.MatchCondition = match.ToString();

            // Check whether the constraint has system parameter.                    
            List<string> parameters = new List<string>();
            m_uiMeta.GetParameterNames(criterion.FieldId, m_destViewId, out parameters);
            if (parameters.Count != 0)
            {
                criterion.CriterionType = CriterionType.Parameter.ToString();
            }
            else
            {
                criterion.CriterionType = CriterionType.Custom.ToString();
            }

            criterion.OperatorID = op;
            criterion.SetValue(value.Split(','));
            criterion.FieldType = "Text";

            return criterion;
        }

        /// <summary>
        /// Searches linearly and returns the first criterion of the last UI query on the given
        /// field, or null if there is none.
        /// </summary>
        private Criterion getLastCriterion(string crit_fieldID)
        {
            foreach (Criterion c in m_lastUIQuery.WhereClause)
            {
                if (c.FieldId == crit_fieldID)
                {
                    return c;
                }            
            }
            return null;
        }

        /// <summary>
        /// Returns "OP_EQUAL" when the field's operator association lists it, and "OP_STR_EQUAL"
        /// otherwise, including when the association has no operators.
        /// </summary>
        private String getEqualOpIDByFieldID(String srcField)
        {
            String OperatorAssociationID = m_uiMeta.GetOperatorAssociationIDByFieldID(srcField);
            List<OperatorInfo> opAss = new List<OperatorInfo>();

            m_uiMeta.GetOperatorAssociationsByID(OperatorAssociationID, out opAss);

            foreach (OperatorInfo op in opAss)
            {
                if (op.OperatorID == "OP_EQUAL")
                {
                    return "OP_EQUAL";
                }
            }

            return "OP_STR_EQUAL";
        }
    }
}
