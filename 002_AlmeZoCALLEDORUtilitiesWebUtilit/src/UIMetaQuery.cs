/*
 * Answers lookups against one XML metadata document that describes query views, their fields and
 * hidden fields, operators, functors, value sets, validators and view-to-view jump associations.
 * Most public methods build an XPath expression and run it through the shared XmlQuery;
 * caller-supplied strings are quoted through XPathLiteral. Results come back either by collecting
 * strings through an EvalString delegate or by walking an XPathNodeIterator. Most lookups return
 * an empty string, an empty collection or None when nothing matches, while a few throw
 * UIMetaQueryException on duplicate matches. Callers normally get the instance through LoadXml,
 * which keeps a single process-wide object, and some value-set lookups also run SQL text stored in
 * the document against a connection string the caller supplies.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml.XPath;
using System.Text;
using AlmeZo.CALLEDOR.Utilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    #region GlobalDefine
    using System;

    #endregion

    /// <summary>
    /// Apart from the static singleton slot and the field-to-value-set cache, no member changes
    /// this object's fields after construction; the other lookups query the document again on each
    /// call.
    /// </summary>
    public sealed class UIMetaQuery
    {
        /// <summary>
        /// Encoding used for single quotes in values that are placed inside
        /// single-quoted XPath literals.
        /// </summary>
        private const string XML_SINGLE_QUOTE_ENCODING = "&#39;";

        /// <summary>
        /// Builds an XPath string literal that represents the given value.
        /// </summary>
        private static string XPathLiteral(string value)
        {
            // A null value is treated as empty, producing the literal '' rather than throwing in
            // IndexOf.
            if (value == null)
                value = string.Empty;
            // Common case: with no single quote in the value, abc becomes 'abc'.
            if (value.IndexOf('\'') < 0)
                return "'" + value + "'";
            // A value with a single quote but no double quote is wrapped in double quotes, e.g.
            // O'Brien becomes "O'Brien".
            if (value.IndexOf('"') < 0)
                return "\"" + value + "\"";
            // XPath 1.0 literals have no escape sequence, so a value holding both quote kinds is
            // split at each single quote and rejoined with concat, each single quote supplied as a
            // double-quoted literal: a'b"c becomes concat('a', "'", 'b"c').
            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }

        #region Constructor

        // Singleton pattern
        private static string sDefaultFilePath = "UIMeta.xml";
        /// <summary>
        /// Shared instance handed out by LoadXml; stays null until the first LoadXml call and is
        /// never reset afterwards.
        /// </summary>
        private static UIMetaQuery uiMeta = null;
        /// <summary>
        /// Guards only the creation of uiMeta in LoadXml.
        /// </summary>
        private static object oLockMe = new object(); 

        /// <summary>
        /// Wrapper over the loaded document through which the document-level queries of this class
        /// run; created once in the constructor.
        /// </summary>
        private XmlQuery xmlQuery;

        /// <summary>
        /// Cache used only by GetValueSetIdByFieldId, keyed by FieldID; misses are stored as empty
        /// strings and entries are never removed. Every access is made under a lock on the
        /// dictionary itself.
        /// </summary>
        private Dictionary<string, string> dictFieldID2ValueSetID = new Dictionary<string, string>();

        /// <summary>
        /// Only string.Empty is swapped for the default path; null is handed to XmlQuery unchanged.
        /// Being public, it also lets callers build instances separate from the one LoadXml shares.
        /// </summary>
        public UIMetaQuery(string filePath)
        {
            if (filePath == string.Empty)
                filePath = sDefaultFilePath;
            xmlQuery = new XmlQuery(filePath);
        }

        /// <summary>
        /// Returns the shared instance, creating it from the default path if no LoadXml call has
        /// created it yet.
        /// </summary>
        public static UIMetaQuery LoadXml()
        {
            return LoadXml(sDefaultFilePath);
        }

        /// <summary>
        /// Double-checked creation: the unlocked test skips the lock once the instance exists, and
        /// the second test inside the lock stops two threads that both saw null from each building
        /// one. Only the first call's path is used; later calls get that same instance whatever
        /// filePath they pass.
        /// </summary>
        public static UIMetaQuery LoadXml(string filePath)
        {
            if (uiMeta == null)
                lock (oLockMe)
                {
                    if (uiMeta == null)
                    {
                        uiMeta = new UIMetaQuery(filePath);
                    }
                }

            return uiMeta;
        }

        #endregion

        /// <summary>
        /// Returns true when at least one View element anywhere in the document carries the given
        /// ViewID; the collected attribute values are only counted.
        /// </summary>
        public bool IsSystemView(string viewID)
        {
            string index = string.Format("//View[@ViewID={0}]/@ViewID", XPathLiteral(viewID));
            List<string> typeList = new List<string>();
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                typeList.Add(typeValue);
            };
            xmlQuery.Select(index, del);

            if (typeList.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the UI elements whose name attribute equals name, or null when none does. A
        /// first pass walks every UI node comparing the attribute in C#, and only on a match is a
        /// second, filtered query run; callers must handle the null.
        /// </summary>
        public XPathNodeIterator GetSystemViewTreeSourceByName(string name)
        {
            bool bFindName = false;
            string index = "//UI";
            XPathNodeIterator nodeIt = xmlQuery.Select(index);
            foreach (XPathNavigator nav in nodeIt)
            {
                if (nav.GetAttribute("name", "") == name)
                {
                    bFindName = true;
                    break;
                }
            }

            if (bFindName)
            {
                index = string.Format("//UI[@name={0}]", XPathLiteral(name));
                return xmlQuery.Select(index);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// This and the next five wrappers each pass one HiddenFieldType to GetHiddenFieldID,
        /// returning that hidden field's FieldID in the view, empty when it is absent, and throwing
        /// UIMetaQueryException when the view lists it more than once.
        /// </summary>
        public string GetAclJoinOnClauseKeyByViewID(string viewID)
        {
            return GetHiddenFieldID(viewID, HiddenFieldType.AclSearchClause);
        }

        public string GetEntityKeyByViewID(string viewID)
        {
            return GetHiddenFieldID(viewID, HiddenFieldType.Entity);
        }

        public string GetTimeKeyByViewID(string viewID)
        {
            return GetHiddenFieldID(viewID, HiddenFieldType.Time);
        }

        public string GetUserIdentityKeyByViewID(string viewID)
        {
            return GetHiddenFieldID(viewID, HiddenFieldType.User);
        }

        public string GetTimeRangeKeyByViewID(string viewID)
        {
            return GetHiddenFieldID(viewID, HiddenFieldType.TimeRange);
        }

        public string GetDefaultSortKeyByViewID(string viewID)
        {
            return GetHiddenFieldID(viewID, HiddenFieldType.DefaultSort);
        }


        /// <summary>
        /// Reads the ASC attribute of the view's DefaultSort hidden field. Returns the string "0"
        /// rather than empty when no such attribute exists, and throws UIMetaQueryException when
        /// several are found, with the same message wording GetHiddenFieldID uses.
        /// </summary>
        public string GetDefaultSortASCByViewID(string viewID)
        {
            string index = string.Format("//View[@ViewID={0}]/HiddenFieldSet/HiddenField[@type='{1}']/@ASC",
                XPathLiteral(viewID), HiddenFieldType.DefaultSort);
            List<string> typeList = new List<string>();
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                typeList.Add(typeValue);
            };
            xmlQuery.Select(index, del);

            if (typeList.Count > 1)
            {
                StringBuilder msg = new StringBuilder("Duplicate data on querying view[" + viewID + "]'s Entity key {" + typeList[0]);
                for (int i = 1; i < typeList.Count; i++)
                {
                    msg.Append(",");
                    msg.Append(typeList[i]);
                }
                msg.Append("}.");
                throw new UIMetaQueryException(msg.ToString());
            }
            else if (typeList.Count == 0)
            {
                return "0";
            }
            else
            {
                return typeList[0];
            }
        }

        private string GetHiddenFieldID(string viewID, HiddenFieldType type)
        {
            string index = string.Format(
                "//View[@ViewID={0}]/HiddenFieldSet/HiddenField[@type='{1}']/@FieldID", XPathLiteral(viewID), type.ToString());
            List<string> typeList = new List<string>();
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                typeList.Add(typeValue);
            };
            xmlQuery.Select(index, del);
            
            // Two or more matches throw: for FieldIDs X and Y in view V the message reads
            // Duplicate data on querying view[V]'s Entity key {X,Y}., with that wording for every
            // hidden field type.
            if (typeList.Count > 1)
            {
                StringBuilder msg = new StringBuilder("Duplicate data on querying view[" + viewID + "]'s Entity key {" + typeList[0]);
                for (int i = 1; i < typeList.Count; i++)
                {
                    msg.Append(",");
                    msg.Append(typeList[i]);
                }
                msg.Append("}.");
                throw new UIMetaQueryException(msg.ToString());
            }
            else if (typeList.Count == 0)
            {
                // A missing hidden field is not an error; callers get string.Empty and must test
                // for it.
                return string.Empty;
            }
            else
            {
                return typeList[0];
            }
        }

        /// <summary>
        /// Fills info from the Operator element whose id matches. info is always a new object with
        /// OperatorID set, even when nothing matches, so a missing operator cannot be detected by
        /// null; if several elements match, each overwrites the fields and the last one wins.
        /// </summary>
        public void GetOperatorInfo(string operatorID, out OperatorInfo info)
        {
            string index = string.Format("//Operators/Operator[@id={0}]", XPathLiteral(operatorID));
            info = new OperatorInfo();
            // An anonymous method cannot capture an out parameter, so the delegate writes through
            // this local alias instead.
            OperatorInfo outInfo = info;
            outInfo.OperatorID = operatorID;
            XmlQuery.EvalNodeIterator evalNodeItr = delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    while (nodeIt.MoveNext())
                    {
                        XPathNavigator nav = nodeIt.Current;
                        string param = nav.GetAttribute("ParameterNum", "");
                        // ParameterNum "*" marks a variable number of operands; any other value
                        // must parse as an integer, and a missing attribute reaches int.Parse as
                        // an empty string and throws FormatException.
                        if (param == "*")
                            outInfo.VaraibleParam = true;
                        else
                        {
                            outInfo.VaraibleParam = false;
                            outInfo.ParameterNum = int.Parse(param);
                        }
                        outInfo.OperatorString = nav.GetAttribute("value", "");
                        // OperandType, SelectMode and AutoQuote are required: Enum.Parse throws
                        // ArgumentException and bool.Parse throws FormatException when the
                        // attribute is missing or holds an unknown name, aborting the whole
                        // lookup.
                        outInfo.OperandType = (OperandType)System.Enum.Parse(typeof(OperandType), nav.GetAttribute("OperandType", ""));
                        outInfo.SelectMode = (SelectMode)System.Enum.Parse(typeof(SelectMode), nav.GetAttribute("SelectMode", ""));
                        outInfo.AutoQuote = bool.Parse(nav.GetAttribute("AutoQuote", ""));
                        outInfo.CastValueString = nav.GetAttribute("CastValue", "");
                        outInfo.LabelID = nav.GetAttribute("LabelID", "");
                    }
                }
            };

            // The delegate is invoked directly on the iterator Select returns; the null test
            // inside covers a null iterator.
            evalNodeItr(xmlQuery.Select(index));
        }

        /// <summary>
        /// Same pattern as GetOperatorInfo for a Functor element: a new FunctorInfo with FunctorID
        /// set is always returned, the last match wins, and a missing ParameterNum makes int.Parse
        /// throw.
        /// </summary>
        public void GetFunctorInfo(string functorID, out FunctorInfo info)
        {
            string index = string.Format("//FieldFunctors/Functor[@id={0}]", XPathLiteral(functorID));
            info = new FunctorInfo();
            FunctorInfo outInfo = info;
            outInfo.FunctorID = functorID;
            XmlQuery.EvalNodeIterator evalNodeItr = delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    while (nodeIt.MoveNext())
                    {
                        XPathNavigator nav = nodeIt.Current;
                        outInfo.ParameterNum = int.Parse (nav.GetAttribute("ParameterNum", ""));
                        outInfo.FunctorString = nav.GetAttribute("value", "");
                    }
                }
            };

            evalNodeItr(xmlQuery.Select(index));
        }

        /// <summary>
        /// Looks the item up by id across every value set. More than one match throws
        /// UIMetaQueryException listing all values; no match writes a line to the console and
        /// returns string.Empty.
        /// </summary>
        public string GetValueByValueID(string valueID)
        { 
            string index = string.Format(
                "//ValueSets/ValueSet/ValueItem[@id={0}]/@value", XPathLiteral(valueID));
            List<string> typeList = new List<string>();
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                typeList.Add(typeValue);
            };
            xmlQuery.Select(index, del);

            if (typeList.Count > 1)
            {
                StringBuilder msg = new StringBuilder("Duplicate value item : id = '" + valueID + "', value = {" + typeList[0]);
                for (int i = 1; i < typeList.Count; i++)
                {
                    msg.Append(",");
                    msg.Append(typeList[i]);
                }
                msg.Append("}.");
                throw new UIMetaQueryException(msg.ToString());
            }
            else if (typeList.Count == 0)
            {
                System.Console.WriteLine("There's no value id :" + valueID);
                return string.Empty;
            }
            else
            {
                return typeList[0];
            }
        }

        public string GetDynamicValue(string valueSetId, string value, string connStr)
        {
            string index = string.Format("//ValueSets/ValueSet[@ValueSetID={0}]/@RunAs", XPathLiteral(valueSetId));
            string sqlCommand = null;
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                // Each string the delegate receives overwrites sqlCommand, so if several value
                // sets share the ID the last one delivered is used.
                sqlCommand = typeValue;
            };
            xmlQuery.Select(index, del);

            if (sqlCommand != null)
            {
                return executeSQLByVar(sqlCommand, value, connStr);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Opens a connection for this single call; the using block disposes it on every path, and
        /// the finally closes the reader even when Read or the conversion throws.
        /// </summary>
        private string executeSQLByVar(string sql, string value, string connStr)
        { 
            string rt = string.Empty;
            using (SqlConnection conn = new SqlConnection(connStr))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                // The value is passed as a parameter named @1 rather than spliced into the text,
                // so the stored SQL must refer to @1; a null value is sent as DBNull.
                cmd.Parameters.AddWithValue("@1", (object)value ?? System.DBNull.Value);
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    // Only the first row's first column is read, converted with ToString; no rows
                    // leave the result as string.Empty.
                    if (reader.Read())
                    {
                        rt = reader[0].ToString();
                    }
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }

            return rt;
        }

        /// <summary>
        /// Two-step lookup: the field's ValueSetID, taken from the first Field with that FieldID in
        /// any view, then the id of the ValueItem in that set whose value attribute equals value.
        /// value must not be null, because Replace is called on it.
        /// </summary>
        public string GetValueId(string fieldId, string value)
        {
            string index = string.Format(
               "//View/FieldSet/Field[@FieldID={0}]/@ValueSetID", XPathLiteral(fieldId));
            List<string> typeList = new List<string>();
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                typeList.Add(typeValue);
            };
            xmlQuery.Select(index, del);

            // When the field has no ValueSetID, or an empty one, the second query is skipped; an
            // empty first result then falls through and string.Empty is returned.
            if (typeList.Count > 0 && typeList[0] != "")
            {
                index = string.Format(
                    "//ValueSets/ValueSet[@ValueSetID={0}]/ValueItem[@value={1}]/@id", XPathLiteral(typeList[0]), XPathLiteral(value.Replace("'", XML_SINGLE_QUOTE_ENCODING)));
                // Cleared so the returned id comes only from the second query and never from the
                // ValueSetID collected above.
                typeList.Clear();
                XmlQuery.EvalString del2 = delegate(string typeValue)
                {
                    typeList.Add(typeValue);
                };
                xmlQuery.Select(index, del2);
            }

            if (typeList.Count > 0)
            {
                return typeList[0];
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns true when any of the given views declares a hidden field of this type. viewIDs
        /// is only read despite ref, and needs at least one entry, since an empty list leaves the
        /// View predicate empty.
        /// </summary>
        private bool HasHiddenField(HiddenFieldType type, ref List<string> viewIDs)
        {
            string pattern = "//View[?IDs]/HiddenFieldSet/HiddenField[@type='?TYPE']/@FieldID";
            string idPattern = "@ViewID=?ID";
            StringBuilder condition = new StringBuilder();
            // Builds an or-joined predicate: for A and B this gives @ViewID='A' or @ViewID='B',
            // with no separator after the last ID.
            for (int i = 0; i < viewIDs.Count; i++)
            {
                string stmt = idPattern.Replace("?ID", XPathLiteral(viewIDs[i]));
                condition.Append(stmt);
                if (i < (viewIDs.Count - 1))
                    condition.Append(" or ");
            }
            // ?TYPE is replaced before the IDs are inserted, so a quoted view ID that happens to
            // contain ?TYPE is left untouched.
            pattern = pattern.Replace("?TYPE", type.ToString());
            pattern = pattern.Replace("?IDs", condition.ToString());

            List<string> typeList = new List<string>();
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                typeList.Add(typeValue);
            };
            xmlQuery.Select(pattern, del);

            if (typeList.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// HasEntityKey, HasTimeKey and HasTimeRangeKey differ only in the HiddenFieldType they
        /// pass; the list is not modified.
        /// </summary>
        public bool HasEntityKey(ref List<string> viewIDs)
        {
            return HasHiddenField(HiddenFieldType.Entity, ref viewIDs);
        }

        public bool HasTimeKey(ref List<string> viewIDs)
        {
            return HasHiddenField(HiddenFieldType.Time, ref viewIDs);
        }

        public bool HasTimeRangeKey(ref List<string> viewIDs)
        {
            return HasHiddenField(HiddenFieldType.TimeRange, ref viewIDs);
        }

        /// <summary>
        /// Collects every FieldID of the view's fields in the order Select delivers them; an
        /// unknown view yields an empty list, not null.
        /// </summary>
        public void GetLogicFieldIDsByViewID(string viewID, out List<string> typeList)
        {
            string index = string.Format(
                "//View[@ViewID={0}]/FieldSet/Field/@FieldID", XPathLiteral(viewID));
            typeList = new List<string>();
            List<string> outTypeList = typeList;
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                outTypeList.Add(typeValue);
            };
            xmlQuery.Select(index, del);
        }

        /// <summary>
        /// Builds one Field per Field element of the view and adds it to a new FieldSet. Unlike the
        /// operator lookups, a missing or unrecognised FieldType, SelectType or FilterType falls
        /// back to None through Enum.IsDefined instead of throwing.
        /// </summary>
        public void GetLogicFieldSetByViewID(string viewID, out FieldSet fieldSet)
        {
            string index = string.Format(
                "//View[@ViewID={0}]/FieldSet/Field", XPathLiteral(viewID));
            fieldSet = new FieldSet();
            FieldSet outFieldSet = fieldSet;
            XmlQuery.EvalNodeIterator evalNodeItr = delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    while (nodeIt.MoveNext())
                    {
                        Field f = new Field();
                        XPathNavigator nav = nodeIt.Current;
                        f.FieldID = nav.GetAttribute("FieldID", "");

                        string fieldType = nav.GetAttribute("FieldType", "");
                        // IsDefined is checked with the raw attribute text, so the value must
                        // match an enum member name exactly, including case; an empty attribute
                        // gives None.
                        if (System.Enum.IsDefined(typeof(FieldType), fieldType))
                            f.FieldType = (FieldType)System.Enum.Parse(typeof(FieldType), fieldType);
                        else
                            f.FieldType = FieldType.None;

                        f.Default = nav.GetAttribute("Default", "");
                        f.OperatorAssID = nav.GetAttribute("OperatorAssID", "");
                        f.FunctorAssID = nav.GetAttribute("FunctorAssID", "");
                        f.ValueSetID = nav.GetAttribute("ValueSetID", "");
                        nav.GetAttribute("Visible", "");
                        f.DefaultOpID = nav.GetAttribute("DefaultOpID", "");

                        string fieldSelectType = nav.GetAttribute("SelectType", "");
                        if (System.Enum.IsDefined(typeof(FieldSelectType), fieldSelectType))
                            f.SelectType = (FieldSelectType)System.Enum.Parse(typeof(FieldSelectType), fieldSelectType);
                        else
                            f.SelectType = FieldSelectType.None;

                        string fieldFilterType = nav.GetAttribute("FilterType", "");
                        if (System.Enum.IsDefined(typeof(FieldFilterType), fieldFilterType))
                            f.FilterType = (FieldFilterType)System.Enum.Parse(typeof(FieldFilterType), fieldFilterType);
                        else
                            f.FilterType = FieldFilterType.None;

                        #region Parse validator
                        // MoveToChild moves the navigator itself, so it is moved back to the
                        // field before the RegExValidator lookup below.
                        if (nav.MoveToChild("RangeValidator", ""))
                        {
                            // An empty ID attribute skips the lookup and leaves the field's range
                            // validator untouched.
                            string rvID = nav.GetAttribute("ID", "");
                            if (rvID != string.Empty)
                            {
                                // The validator definition lives in a shared Validators section
                                // and is resolved by its ID.
                                getRangeValidaorInfoByID(rvID, ref f.m_rangeValidator);
                            }
                            nav.MoveToParent();
                        }

                        if (nav.MoveToChild("RegExValidator", ""))
                        {
                            string reID = nav.GetAttribute("ID", "");
                            if (reID != string.Empty)
                            {
                                getRegularExprInfoByID(reID, ref f.m_regExValidator);
                            }
                        }
                        #endregion
                        // Every Field element produces an entry, including those without
                        // validators.
                        outFieldSet.Add(f);
                    }
                }
            };

            evalNodeItr(xmlQuery.Select(index));
        }

        /// <summary>
        /// Copies RegEx and ErrorMsg from the first RegExValidator with this ID under the document
        /// root path. Both are assigned even when no validator matches, leaving them empty.
        /// </summary>
        void getRegularExprInfoByID(string regularExprValidatorID, ref RegExValidator regExValidator)
        {
            string index = string.Format(
                "/InformationMetaDatas/InformationMetaData/Validators/RegExValidators/RegExValidator[@ID={0}]", XPathLiteral(regularExprValidatorID));
            string expr = string.Empty;
            string errMsg = string.Empty;

            XmlQuery.EvalNodeIterator evalNodeItr = delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    if (nodeIt.MoveNext())
                    {
                        XPathNavigator nav = nodeIt.Current;
                        expr = nav.GetAttribute("RegEx", "");
                        errMsg = nav.GetAttribute("ErrorMsg", "");
                    }
                }
            };

            evalNodeItr(xmlQuery.Select(index));
            regExValidator.RegEx = expr;
            regExValidator.ErrorMsg = errMsg;
        }

        /// <summary>
        /// Same as getRegularExprInfoByID for range validators: Type, Min and Max are copied as raw
        /// strings without conversion, and an unknown ID sets all four to empty.
        /// </summary>
        void getRangeValidaorInfoByID(string rangeValidatorID, ref RangeValidator rangeValidator)
        {
            string index = string.Format(
                "/InformationMetaDatas/InformationMetaData/Validators/RangeValidators/RangeValidator[@ID={0}]", XPathLiteral(rangeValidatorID));
            string type = string.Empty;
            string min = string.Empty;
            string max = string.Empty;
            string errMsg = string.Empty;

            XmlQuery.EvalNodeIterator evalNodeItr = delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    if (nodeIt.MoveNext())
                    {
                        XPathNavigator nav = nodeIt.Current;
                        type = nav.GetAttribute("Type", "");
                        min = nav.GetAttribute("Min", "");
                        max = nav.GetAttribute("Max", "");
                        errMsg = nav.GetAttribute("ErrorMsg", "");
                    }
                }
            };

            evalNodeItr(xmlQuery.Select(index));
            rangeValidator.Type = type;
            rangeValidator.Min = min;
            rangeValidator.Max = max;
            rangeValidator.ErrorMsg = errMsg;
        }

        /// <summary>
        /// Returns the DefaultOpID of the OperatorAssociation with this id, found at any depth; the
        /// last delivered value wins and a missing one gives string.Empty.
        /// </summary>
        public string GetDefaultOpIDbyAssociationID(string OpAssID)
        {
            string index = string.Format(
                "//OperatorAssociation[@id={0}]/@DefaultOpID", XPathLiteral(OpAssID));
            string defaultDest = null;
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                defaultDest = typeValue;
            };
            xmlQuery.Select(index, del);

            if (defaultDest != null)
            {
                return defaultDest;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Resolves each OperatorItem id of the association into a full OperatorInfo through a
        /// nested GetOperatorInfo query run from inside the delegate. GetOperatorInfo always
        /// assigns a new object, so an item naming an undefined operator still adds an entry
        /// carrying only its OperatorID; a malformed Operator element throws and ends the whole
        /// call.
        /// </summary>
        public void GetOperatorAssociationsByID(string opAssID, out List<OperatorInfo> typeList)
        {
            string index = string.Format(
                "//OperatorAssociations/OperatorAssociation[@id={0}]/OperatorItem/@id", XPathLiteral(opAssID));
            typeList = new List<OperatorInfo>();
            List<OperatorInfo> outTypeList = typeList;
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                OperatorInfo info;
				GetOperatorInfo(typeValue, out info);
				if (info != null)
				{
					outTypeList.Add(info);
				}
            };
            xmlQuery.Select(index, del);
        }

        #region Fuctor
        /// <summary>
        /// Returns the FunctorAssID of the first Field with this FieldID found in any view, or
        /// string.Empty; the view is not part of the match.
        /// </summary>
        public string GetFunctorAssociationIDByFieldID(string fieldID)
        {
            string index = string.Format("//View/FieldSet/Field[@FieldID={0}]/@FunctorAssID", XPathLiteral(fieldID));

            List<string> typeList = new List<string>();
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                typeList.Add(typeValue);
            };
            xmlQuery.Select(index, del);

            if (typeList.Count > 0)
                return typeList[0];
            else
                return string.Empty;
        }
        /// <summary>
        /// Same lookup as above for the OperatorAssID attribute.
        /// </summary>
        public string GetOperatorAssociationIDByFieldID(string fieldID)
        {
            string index = string.Format("//View/FieldSet/Field[@FieldID={0}]/@OperatorAssID", XPathLiteral(fieldID));

            List<string> typeList = new List<string>();
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                typeList.Add(typeValue);
            };
            xmlQuery.Select(index, del);

            if (typeList.Count > 0)
                return typeList[0];
            else
                return string.Empty;
        }

        /// <summary>
        /// Get FunctorAss that user can select on current UI 
        /// </summary>
        /// <param name="fieldID"></param>
        public void GetFunctorAssociationsByFieldID(string fieldID,out List<FunctorInfo> typeList)
        {
            // typeList is created first so callers get an empty list when the field has no functor
            // association; otherwise it is replaced by the list GetFunctorAssociationsByID builds.
            string ftAssID=GetFunctorAssociationIDByFieldID(fieldID);
			typeList = new List<FunctorInfo>();
            if (ftAssID != string.Empty)
                GetFunctorAssociationsByID(ftAssID, out typeList);
        }

		/// <summary>
		/// Mirrors GetOperatorAssociationsByID: every FunctorItem id becomes a FunctorInfo from a
		/// nested GetFunctorInfo query, and an id with no Functor element still adds an entry
		/// holding just its FunctorID.
		/// </summary>
		public void GetFunctorAssociationsByID(string ftAssID,out List<FunctorInfo> typeList)
		{
			string index = string.Format(
				"//FunctorAssociations/FunctorAssociation[@id={0}]/FunctorItem/@id", XPathLiteral(ftAssID));
			typeList = new List<FunctorInfo>();
			List<FunctorInfo> outTypeList = typeList;
			XmlQuery.EvalString del = delegate(string typeValue)
			{
				FunctorInfo info;
				GetFunctorInfo(typeValue, out info);
				if (info != null)
				{
					outTypeList.Add(info);
				}
			};
			xmlQuery.Select(index, del);
		}
        #endregion

        /// <summary>
        /// Builds the ValueSet for the ID. GenType is required: Enum.Parse throws when it is
        /// missing or unknown. Static sets copy their ValueItem children; any other GenType runs
        /// the GenCode SQL against connStr and turns each row into an item.
        /// </summary>
        public void GetValueSetByID(string valueSetID, out ValueSet valueSet, string connStr)
        {
            string index = string.Format(
                "//ValueSets/ValueSet[@ValueSetID={0}]", XPathLiteral(valueSetID));
            valueSet = new ValueSet();
            ValueSet outValueSet = valueSet;
            outValueSet.ValueSetID = valueSetID;
            XmlQuery.EvalNodeIterator evalNodeItr = delegate(XPathNodeIterator nodeIt) 
            {
                if (nodeIt != null)
                {
                    while (nodeIt.MoveNext())
                    {
                        XPathNavigator nav = nodeIt.Current;
                        outValueSet.GenType = (ValueSetGeneratedType)System.Enum.Parse(typeof(ValueSetGeneratedType), nav.GetAttribute("GenType", ""));
                        outValueSet.ResourceCategory = new XmlResourceCategory();
                        outValueSet.ResourceCategory.m_idMappingCategory = nav.GetAttribute("IdMappingCategory", "");
                        outValueSet.ResourceCategory.m_strTableCategory = nav.GetAttribute("StrTableCategory", "");

                        if (outValueSet.GenType == ValueSetGeneratedType.Static)
                        {
                            outValueSet.GenCode = string.Empty;
                            // Relative query from the ValueSet node, so only its own ValueItem
                            // children are read; each item keeps its own resource categories,
                            // which may be empty.
                            XPathNodeIterator it = nav.Select(nav.Compile("./ValueItem"));
                            if (it != null)
                            {
                                while (it.MoveNext())
                                {
                                    XPathNavigator node = it.Current;
                                    ValueInfo v = new ValueInfo();
                                    v.ValueID = node.GetAttribute("id", "");
                                    v.Value = node.GetAttribute("value", "");
                                    v.ResourceCategory = new XmlResourceCategory();
                                    v.ResourceCategory.m_idMappingCategory = node.GetAttribute("IdMappingCategory", "");
                                    v.ResourceCategory.m_strTableCategory = node.GetAttribute("StrTableCategory", "");
                                    outValueSet.Add(v);
                                }
                            }
                        }
                        else
                        {
                            //dynamic generate valueSet by SQL
                            outValueSet.GenCode = nav.GetAttribute("GenCode", "");
                            using (SqlConnection conn = new SqlConnection(connStr))
                            {
                                // Open sits outside the try, so a bad connection string or
                                // unreachable server propagates to the caller rather than
                                // producing the N/A item.
                                conn.Open();
                                SqlCommand cmd = conn.CreateCommand();
                                cmd.CommandText = outValueSet.GenCode;
                                SqlDataReader reader = null;
                                try
                                {
                                    reader = cmd.ExecuteReader();
                                    while (reader.Read())
                                    {
                                        ValueInfo vInfo = new ValueInfo();
                                        // Only the first column is read, and it serves as both
                                        // ValueID and Value; dynamic items carry empty resource
                                        // categories.
                                        vInfo.ValueID = reader[0].ToString();
                                        vInfo.Value = reader[0].ToString();
                                        vInfo.ResourceCategory = new XmlResourceCategory();
                                        vInfo.ResourceCategory.m_idMappingCategory = "";
                                        vInfo.ResourceCategory.m_strTableCategory = "";
                                        outValueSet.Add(vInfo);
                                    }
                                }
                                catch (System.Exception)
                                {
                                    //for client's debug
                                    outValueSet.Clear();
                                    // A failure while reading discards rows already added, so the
                                    // set ends up holding exactly one N/A item.
                                    ValueInfo v = new ValueInfo();
                                    v.Value = "N/A";
                                    v.ValueID = "N/A";
                                    outValueSet.Add(v);
                                }
                                finally
                                {
                                    if (reader != null)
                                    {
                                        reader.Close();
                                    }
                                }
                            }
                        }//End else
                    }//End while
                }
            };
            evalNodeItr(xmlQuery.Select(index));
        }

        /// <summary>
        /// Finds the first ValueSet that contains an item with this id and copies its two
        /// categories; both stay empty when no set matches.
        /// </summary>
        private void getParentResourceCategoryByValueId(string valueID, out XmlResourceCategory category)
        {
            string index = string.Format(
                "//ValueSets/ValueSet[ValueItem/@id={0}]", XPathLiteral(valueID));
            category = new XmlResourceCategory();
            category.m_strTableCategory = "";
            category.m_idMappingCategory = "";
            XmlResourceCategory outCategory = category;
            XmlQuery.EvalNodeIterator evalNodeItr = delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    if (nodeIt.MoveNext())
                    {
                        XPathNavigator nav = nodeIt.Current;
                        outCategory.m_idMappingCategory = nav.GetAttribute("IdMappingCategory", "");
                        outCategory.m_strTableCategory = nav.GetAttribute("StrTableCategory", "");
                        return;
                    }
                }
            };

            evalNodeItr(xmlQuery.Select(index));
        }

        /// <summary>
        /// Reads the categories declared on the item itself, then fills each empty one from the
        /// enclosing value set. For example, an item with StrTableCategory X and no
        /// IdMappingCategory returns X plus the parent set's IdMappingCategory.
        /// </summary>
        public void GetResourceCategoryByValueId(string valueID, out XmlResourceCategory category)
        {
            string index = string.Format(
                "//ValueSets/ValueSet/ValueItem[@id={0}]", XPathLiteral(valueID));
            category = new XmlResourceCategory();
            category.m_strTableCategory = "";
            category.m_idMappingCategory = "";
            XmlResourceCategory outCategory = category;
            XmlQuery.EvalNodeIterator evalNodeItr = delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    if (nodeIt.MoveNext())
                    {
                        XPathNavigator nav = nodeIt.Current;
                        outCategory.m_idMappingCategory = nav.GetAttribute("IdMappingCategory", "");
                        outCategory.m_strTableCategory = nav.GetAttribute("StrTableCategory", "");
                        return;
                    }
                }
            };

            evalNodeItr(xmlQuery.Select(index));


            // The parent query runs only when at least one category is empty, and each field is
            // filled independently, so a category declared on the item is never overwritten.
            if (category.m_idMappingCategory == "" || category.m_strTableCategory == "")
            {
                XmlResourceCategory parentCategory;
                getParentResourceCategoryByValueId(valueID, out parentCategory);
                if (category.m_strTableCategory == "")
                {
                    category.m_strTableCategory = parentCategory.m_strTableCategory;
                }

                if (category.m_idMappingCategory == "")
                {
                    category.m_idMappingCategory= parentCategory.m_idMappingCategory;
                }
            }
        }

        /// <summary>
        /// Finds the item by its value within one value set, with single quotes encoded, and
        /// returns its categories; value must not be null.
        /// </summary>
        public void GetResourceCategory(string valueSetID, string value, out XmlResourceCategory category)
        {
            string index = string.Format(
                "//ValueSets/ValueSet[@ValueSetID={0}]/ValueItem[@value={1}]", XPathLiteral(valueSetID), XPathLiteral(value.Replace("'", XML_SINGLE_QUOTE_ENCODING)));
            category = new XmlResourceCategory();
            category.m_strTableCategory = "";
            category.m_idMappingCategory = "";
            XmlResourceCategory outCategory = category;
            XmlQuery.EvalNodeIterator evalNodeItr = delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    if (nodeIt.MoveNext())
                    {
                        XPathNavigator nav = nodeIt.Current;
                        outCategory.m_idMappingCategory = nav.GetAttribute("IdMappingCategory", "");
                        outCategory.m_strTableCategory = nav.GetAttribute("StrTableCategory", "");
                        return;
                    }
                }
            };

            evalNodeItr(xmlQuery.Select(index));

            // Falls back only when StrTableCategory is empty, and then both fields are overwritten
            // with the set's values, so an IdMappingCategory found on the item is replaced too. No
            // fallback happens when only IdMappingCategory is empty.
            if (category.m_strTableCategory == "")
            {
                index = string.Format(
                    "//ValueSets/ValueSet[@ValueSetID={0}]", XPathLiteral(valueSetID));
                evalNodeItr = delegate(XPathNodeIterator nodeIt)
                {
                    if (nodeIt != null)
                    {
                        if (nodeIt.MoveNext())
                        {
                            XPathNavigator nav = nodeIt.Current;
                            outCategory.m_idMappingCategory = nav.GetAttribute("IdMappingCategory", "");
                            outCategory.m_strTableCategory = nav.GetAttribute("StrTableCategory", "");
                            return;
                        }
                    }
                };
                evalNodeItr(xmlQuery.Select(index));
            }
        }

        public string GetValueSetIdByFieldId(string fieldId)
        {
            // The lock is released between the cache check and the query, so two threads missing
            // on the same FieldID may both query; both then write the same result.
            lock (dictFieldID2ValueSetID)
            {
                if (dictFieldID2ValueSetID.ContainsKey(fieldId))
                {
                    return dictFieldID2ValueSetID[fieldId];
                }
            }

            string index = string.Format("//View/FieldSet/Field[@FieldID={0}]/@ValueSetID", XPathLiteral(fieldId));
            List<string> typeList = new List<string>();
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                typeList.Add(typeValue);
            };
            xmlQuery.Select(index, del);

            // Like GetValueId, this takes the first ValueSetID found for the FieldID in any view.
            if (typeList.Count > 0)
            {
                lock (dictFieldID2ValueSetID)
                    dictFieldID2ValueSetID[fieldId] = typeList[0];
                return typeList[0];
            }
            else
            {
                // Misses are cached too, so a FieldID absent from the document is answered from
                // the cache on later calls without another query.
                lock (dictFieldID2ValueSetID)
                    dictFieldID2ValueSetID[fieldId] = string.Empty;
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the raw FieldType text of the first Field with this FieldID in any view, without
        /// mapping it to the FieldType enum; string.Empty when absent.
        /// </summary>
        public string GetFieldTypeByFieldId(string fieldId)
        {
            string index = string.Format(
               "//View/FieldSet/Field[@FieldID={0}]/@FieldType", XPathLiteral(fieldId));
            List<string> typeList = new List<string>();
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                typeList.Add(typeValue);
            };
            xmlQuery.Select(index, del);

            if (typeList.Count > 0)
            {
                return typeList[0];
            }
            else
            {
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Maps a criteria control type to its ValueSetID; the last delivered match wins and a
        /// missing one gives string.Empty.
        /// </summary>
        public string GetValueSetIdByControlType(string controlType)
        {
            string index = string.Format(
              "//CriteriaControlAssociations/CriteriaControl[@type={0}]/@ValueSetID", XPathLiteral(controlType));
            string valueSetID = null;
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                valueSetID = typeValue;
            };
            xmlQuery.Select(index, del);

            if (valueSetID != null)
            {
                return valueSetID;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Lists the name of every Parameter under the given field of the given view; both IDs must
        /// match, and nothing found yields an empty list.
        /// </summary>
        public void GetParameterNames(string fieldID, string viewID, out List<string> typeList)
        {
            string index = string.Format(
                "//View[@ViewID={0}]/FieldSet/Field[@FieldID={1}]/Parameter/@name", XPathLiteral(viewID), XPathLiteral(fieldID));
            typeList = new List<string>();
            List<string> outTypeList = typeList;
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                outTypeList.Add(typeValue);
            };
            xmlQuery.Select(index, del);
        }

        /// <summary>
        /// Finds the Parameter with this name among the view's fields and returns the FieldType of
        /// the Field that owns it.
        /// </summary>
        public string GetControlTypeByParaName(string viewID, string paraName)
        {
            string index = string.Format(
                "//View[@ViewID={0}]/FieldSet/Field/Parameter[@name={1}]", XPathLiteral(viewID), XPathLiteral(paraName));
            string controlType = null;
            XmlQuery.EvalNodeIterator evalNodeItr = delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    while (nodeIt.MoveNext())
                    {
                        XPathNavigator nav = nodeIt.Current;
                        // Moving to the parent takes the navigator from the Parameter to its
                        // Field, where FieldType is declared; with several matches the last
                        // parent's type is kept.
                        nav.MoveToParent();
                        controlType = nav.GetAttribute("FieldType", "");
                    }
                }
            };

            evalNodeItr(xmlQuery.Select(index));

            if (controlType != null)
            {
                return controlType;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the ViewType of a view under QueryViews. A first pass compares ViewID in C# over
        /// all views; only if one matches is the attribute queried, and string.Empty covers both a
        /// missing view and a missing ViewType.
        /// </summary>
        public string GetViewType(string viewID)
        {
            bool exist = false;
            string index = "//QueryViews/View";
            XPathNodeIterator nodeItr = xmlQuery.Select(index);
            foreach (XPathNavigator nav in nodeItr)
            {
                if (nav.GetAttribute("ViewID", "") == viewID)
                {
                    exist = true;
                    break;
                }
            }

            if (exist == true)
            {
                index = string.Format("//QueryViews/View[@ViewID={0}]/@ViewType", XPathLiteral(viewID));
                string valueSetID = null;
                XmlQuery.EvalString del = delegate(string typeValue)
                {
                    valueSetID = typeValue;
                };
                xmlQuery.Select(index, del);

                if (valueSetID != null)
                {
                    return valueSetID;
                } 
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the select type of a field in a view, or None if it is not defined.
        /// </summary>
        /// <param name="viewID"></param>
        /// <param name="fieldID"></param>
        /// <returns></returns>
        public FieldSelectType GetSelectType(string viewID, string fieldID)
        {
            // The path starts at QueryViews, whereas GetLogicFieldSetByViewID matches a View at
            // any depth, so the two can disagree for a view placed elsewhere.
            string index = string.Format("//QueryViews/View[@ViewID={0}]/FieldSet/Field[@FieldID={1}]/@SelectType", XPathLiteral(viewID), XPathLiteral(fieldID));
            string val = null;
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                val = typeValue;
            };
            xmlQuery.Select(index, del);

            // When no SelectType attribute exists, val stays null, and None is returned.
            if (val != null && System.Enum.IsDefined (typeof(FieldSelectType), val))
                return (FieldSelectType)System.Enum.Parse(typeof(FieldSelectType), val);
            else
                return FieldSelectType.None;
        }

        public FieldFilterType GetFilterType(string viewID, string fieldID)
        {
            string index = string.Format("//QueryViews/View[@ViewID={0}]/FieldSet/Field[@FieldID={1}]/@FilterType", XPathLiteral(viewID), XPathLiteral(fieldID));
            string val = null;
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                val = typeValue;
            };
            xmlQuery.Select(index, del);

            // When no FilterType attribute exists, val stays null, and None is returned.
            if (val != null && System.Enum.IsDefined(typeof(FieldFilterType), val))
                return (FieldFilterType)System.Enum.Parse(typeof(FieldFilterType), val);
            else
                return FieldFilterType.None;
        }

        /// <summary>
        /// Get parameter name and type in a view.
        /// </summary>
        /// <param name="viewID"></param>
        /// <param name="typeList">dictionary value is control type</param>
        public void GetAllParameter(string viewID, out Dictionary<string, string> typeList)
        {
            // Maps each Parameter name in the view to the FieldType of its owning Field.
            // Dictionary.Add throws ArgumentException if two parameters in the view share a name.
            string index = string.Format("//View[@ViewID={0}]/FieldSet/Field/Parameter", XPathLiteral(viewID));
            typeList = new Dictionary<string, string>();
            Dictionary<string, string> outTypeList = typeList;
            XmlQuery.EvalNodeIterator evalNodeItr = delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    while (nodeIt.MoveNext())
                    {
                        XPathNavigator nav = nodeIt.Current;
                        string paraName = nav.GetAttribute("name", "");
                        // The current navigator is moved from the Parameter up to its Field to
                        // read FieldType there.
                        nav.MoveToParent();
                        string controlType = nav.GetAttribute("FieldType", "");
                        outTypeList.Add(paraName, controlType);
                    }
                }
            };

            evalNodeItr(xmlQuery.Select(index));
        }

        /// <summary>
        /// True when the source view's association has a Switch keyed on this field; the SrcFieldID
        /// attribute values are only counted.
        /// </summary>
        public bool IsSwitchField(string srcViewID, string srcFieldID)
        {
            string index = string.Format("//ViewAssociation[@SrcViewID={0}]/Switch[@SrcFieldID={1}]/@SrcFieldID", XPathLiteral(srcViewID), XPathLiteral(srcFieldID));
            List<string> typeList = new List<string>();
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                typeList.Add(typeValue);
            };
            xmlQuery.Select(index, del);

            if (typeList.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Counts DictionaryCase Url attributes under the switch, using the absolute root path
        /// rather than a search from anywhere; any count above zero returns true.
        /// </summary>
        public bool IsHasDictionaryCase(string srcViewID, string srcFieldID)
        {
            int urlCount = 0;
            string index = string.Format("/InformationMetaDatas/InformationMetaData/ViewAssociations/ViewAssociation[@SrcViewID={0}]/Switch[@SrcFieldID={1}]/DictionaryCase/@Url", XPathLiteral(srcViewID), XPathLiteral(srcFieldID));
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                urlCount++;
            };
            xmlQuery.Select(index, del);

            if (urlCount == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Reads the first DictionaryCase under the switch: its Url, plus each Param child's name
        /// and value into Param_list.
        /// </summary>
        public bool GetDictionaryInfo(string srcViewID, string srcFieldID, out DictionaryCase dictCase)
        {
            bool ret = false;
            string index = string.Format("/InformationMetaDatas/InformationMetaData/ViewAssociations/ViewAssociation[@SrcViewID={0}]/Switch[@SrcFieldID={1}]/DictionaryCase", XPathLiteral(srcViewID), XPathLiteral(srcFieldID));
            dictCase = new DictionaryCase();
            DictionaryCase outDictCase = dictCase;
            XmlQuery.EvalNodeIterator evalNodeItr = delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    // ret is set as soon as Select hands back an iterator, before MoveNext checks
                    // whether it holds any DictionaryCase.
                    ret = true;
                    if (nodeIt.MoveNext())
                    {
                        XPathNavigator nav = nodeIt.Current;
                        outDictCase.Url = nav.GetAttribute("Url", "");

                        XPathNodeIterator it = nav.Select(nav.Compile("./Param"));
                        if (it != null)
                        {
                            while (it.MoveNext())
                            {
                                XPathNavigator node = it.Current;
                                string key = node.GetAttribute("name", "");
                                string value = node.GetAttribute("value", "");
                                outDictCase.Param_list.Add(key, value);
                            }
                        }
                    }
                }
            };
            evalNodeItr(xmlQuery.Select(index));

            return ret;
        }

        /// <summary>
        /// Lists the DestViewID of every Case whose value matches under the switch; value must not
        /// be null and is matched with single quotes encoded.
        /// </summary>
        public void GetCaseDestViewIDs(string srcViewID, string srcFieldID, string value, out List<string> typeList)
        {
            string index = string.Format("//ViewAssociation[@SrcViewID={0}]/Switch[@SrcFieldID={1}]/Case[@value={2}]/@DestViewID", XPathLiteral(srcViewID), XPathLiteral(srcFieldID), XPathLiteral(value.Replace("'", XML_SINGLE_QUOTE_ENCODING)));
            typeList = new List<string>();
            List<string> outTypeList = typeList;
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                outTypeList.Add(typeValue);
            };
            xmlQuery.Select(index, del);
        }

        /// <summary>
        /// Returns the DestViewID of the switch's DefaultCase, the last match winning, or
        /// string.Empty.
        /// </summary>
        public string GetDefaultCaseDestViewID(string srcViewID, string srcFieldID)
        {
            string index = string.Format("//ViewAssociation[@SrcViewID={0}]/Switch[@SrcFieldID={1}]/DefaultCase/@DestViewID", XPathLiteral(srcViewID), XPathLiteral(srcFieldID));
            string defaultDest = null;
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                defaultDest = typeValue;
            };
            xmlQuery.Select(index, del);

            if (defaultDest != null)
            {
                return defaultDest;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Counts matching Case elements by how many times the delegate is invoked, searching only
        /// under ViewAssociations/ViewAssociation, whereas the neighbouring lookups start from any
        /// ViewAssociation.
        /// </summary>
        public int GetCaseCount(string srcViewID, string srcFieldID, string value)
        {
            string index = string.Format("//ViewAssociations/ViewAssociation[@SrcViewID={0}]/Switch[@SrcFieldID={1}]/Case[@value={2}]", XPathLiteral(srcViewID), XPathLiteral(srcFieldID), XPathLiteral(value.Replace("'", XML_SINGLE_QUOTE_ENCODING)));
            int count = 0;
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                count++;
            };
            xmlQuery.Select(index, del);

            return count;
        }

        /// <summary>
        /// Assembles the jump to destViewID for a chosen value: keys and additional criteria come
        /// from the Case matching value and destViewID, or from the DefaultCase for destViewID when
        /// that Case supplies neither.
        /// </summary>
        public Case GetJumpCase(string srcViewID, string srcFieldID, string value, string destViewID)
        {
            Case tCase = new Case();
            bool defaultJump = false;

            List<AssociatedKey> assKeyList = new List<AssociatedKey>();
            GetAllAssociatedKey(srcViewID, srcFieldID, value, destViewID, out assKeyList);
            string addCriteria = GetJumpAdditionalCriteria(srcViewID, srcFieldID, value, destViewID);
            // If we couldn't get the jump association by src information, we should go to default JumpAssociation.
            if (assKeyList.Count == 0 && addCriteria == string.Empty)
            {
                defaultJump = true;
                GetAllAssociatedKeyByDefaultJump(srcViewID, srcFieldID, destViewID, out assKeyList);
                addCriteria = GetJumpAdditionalCriteriaByDefaultJump(srcViewID, srcFieldID, destViewID);
            }

            // Value is set only for a value-specific jump; a default jump leaves it unset.
            if (!defaultJump)
            {
                tCase.Value = value;
            }
            
            tCase.DestViewId = destViewID;
            tCase.AdditionalCriteria = addCriteria;
            // A new list is built from the keys rather than storing assKeyList itself.
            tCase.assKeyList = new List<AssociatedKey>(assKeyList);   
            return tCase;
        }

        /// <summary>
        /// Reads every Key under the Case matching both value and destViewID into an AssociatedKey.
        /// SrcType is required: Enum.Parse throws when it is missing or unknown.
        /// </summary>
        public void GetAllAssociatedKey(string srcViewID, string srcFieldID, string value, string destViewID, out List<AssociatedKey> typeList)
        {
            string index = string.Format("//ViewAssociation[@SrcViewID={0}]/Switch[@SrcFieldID={1}]/Case[@value={2} and @DestViewID={3}]/Keys/Key", XPathLiteral(srcViewID), XPathLiteral(srcFieldID), XPathLiteral(value.Replace("'", XML_SINGLE_QUOTE_ENCODING)), XPathLiteral(destViewID));
            typeList = new List<AssociatedKey>();
            List<AssociatedKey> outTypeList = typeList;
            XmlQuery.EvalNodeIterator evalNodeItr = delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    while (nodeIt.MoveNext())
                    {
                        XPathNavigator nav = nodeIt.Current;
                        AssociatedKey assKey = new AssociatedKey();
                        assKey.SrcKeyType = (SrcKeyType)System.Enum.Parse(typeof(SrcKeyType), nav.GetAttribute("SrcType", ""));
                        assKey.SrcKey = nav.GetAttribute("SrcKey", "");
                        assKey.DestKey = nav.GetAttribute("DestKey", "");
                        outTypeList.Add(assKey);
                    }
                }
            };
            evalNodeItr(xmlQuery.Select(index));
        }

        /// <summary>
        /// Returns the value of the matching Case's AdditionalCriteria, or string.Empty;
        /// GetJumpCase treats empty results from both this and the key lookup as the trigger for
        /// the default jump.
        /// </summary>
        public string GetJumpAdditionalCriteria(string srcViewID, string srcFieldID, string value, string destViewID)
        {
            string index = string.Format("//ViewAssociation[@SrcViewID={0}]/Switch[@SrcFieldID={1}]/Case[@value={2} and @DestViewID={3}]/AdditionalCriteria/@value", XPathLiteral(srcViewID), XPathLiteral(srcFieldID), XPathLiteral(value.Replace("'", XML_SINGLE_QUOTE_ENCODING)), XPathLiteral(destViewID));
            string additionalCriteria = null;
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                additionalCriteria = typeValue;
            };
            xmlQuery.Select(index, del);

            if (additionalCriteria != null)
            {
                return additionalCriteria;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// True when the view has at least one field whose FilterType is Required, counted through
        /// the delegate calls on the selected Field nodes.
        /// </summary>
        public bool IsHaveDefaultCriteria(string viewId)
        {
            string index = string.Format("//QueryViews/View[@ViewID={0}]/FieldSet/Field[@FilterType='Required']", XPathLiteral(viewId));
            int defaultCrietriaCount = 0;
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                defaultCrietriaCount++;
            };
            xmlQuery.Select(index, del);

            if (defaultCrietriaCount != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool IsHaveDefaultCriteriaWithoutDateTime(string viewId)
        {
            // Same test excluding Date_Wizard fields. Under XPath comparison rules, @FieldType !=
            // 'Date_Wizard' is false when the attribute is missing, so a Required field without
            // FieldType is not counted either.
            string index = string.Format("//QueryViews/View[@ViewID={0}]/FieldSet/Field[@FilterType='Required' and @FieldType != 'Date_Wizard']", XPathLiteral(viewId));
            int defaultCrietriaCount = 0;
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                defaultCrietriaCount++;
            };
            xmlQuery.Select(index, del);

            if (defaultCrietriaCount != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Default-case counterpart of GetAllAssociatedKey: reads the Keys under the DefaultCase
        /// for destViewID, with the same required SrcType.
        /// </summary>
        public void GetAllAssociatedKeyByDefaultJump(string srcViewID, string srcFieldID, string destViewID, out List<AssociatedKey> typeList)
        {
            string index = string.Format("//ViewAssociation[@SrcViewID={0}]/Switch[@SrcFieldID={1}]/DefaultCase[@DestViewID={2}]/Keys/Key", XPathLiteral(srcViewID), XPathLiteral(srcFieldID), XPathLiteral(destViewID));
            typeList = new List<AssociatedKey>();
            List<AssociatedKey> outTypeList = typeList;
            XmlQuery.EvalNodeIterator evalNodeItr = delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    while (nodeIt.MoveNext())
                    {
                        XPathNavigator nav = nodeIt.Current;
                        AssociatedKey assKey = new AssociatedKey();
                        assKey.SrcKeyType = (SrcKeyType)System.Enum.Parse(typeof(SrcKeyType), nav.GetAttribute("SrcType", ""));
                        assKey.SrcKey = nav.GetAttribute("SrcKey", "");
                        assKey.DestKey = nav.GetAttribute("DestKey", "");
                        outTypeList.Add(assKey);
                    }
                }
            };
            evalNodeItr(xmlQuery.Select(index));
        }

        /// <summary>
        /// Default-case counterpart of GetJumpAdditionalCriteria; string.Empty when none is
        /// declared.
        /// </summary>
        public string GetJumpAdditionalCriteriaByDefaultJump(string srcViewID, string srcFieldID, string destViewID)
        {
            string index = string.Format("//ViewAssociation[@SrcViewID={0}]/Switch[@SrcFieldID={1}]/DefaultCase[@DestViewID={2}]/AdditionalCriteria/@value", XPathLiteral(srcViewID), XPathLiteral(srcFieldID), XPathLiteral(destViewID));
            string additionalCriteria = null;
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                additionalCriteria = typeValue;
            };
            xmlQuery.Select(index, del);

            if (additionalCriteria != null)
            {
                return additionalCriteria;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Lists the FieldID of every field in the view whose FilterType is Required; an empty list
        /// when there are none.
        /// </summary>
        public void GetAllRequiredFilterNames(string viewID, out List<string> typeList)
        {
            string index = string.Format("//View[@ViewID={0}]/FieldSet/Field[@FilterType='Required']/@FieldID", XPathLiteral(viewID));
            typeList = new List<string>();
            List<string> outTypeList = typeList;
            XmlQuery.EvalString del = delegate(string typeValue)
            {
                outTypeList.Add(typeValue);
            };
            xmlQuery.Select(index, del);
        }

        /// <summary>
        /// Returns the raw iterator over the value set nodes with this ID, without the GenType
        /// handling or SQL of the overload that takes a connection string.
        /// </summary>
        public XPathNodeIterator GetValueSetByID(string strID)
        {
            string strXPath = string.Format("//ValueSet[@ValueSetID={0}]", XPathLiteral(strID));
            return xmlQuery.Select(strXPath);
        }
    }
}
