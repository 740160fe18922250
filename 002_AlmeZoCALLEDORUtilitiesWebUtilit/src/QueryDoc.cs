/*
 * Describes an ad hoc query job as XML-serializable objects and gives typed access to it. The data
 * classes keep each value in a public double-underscore field that XmlSerializer writes as an
 * attribute or element, while a matching property marked XmlIgnore is what code uses; some of
 * those properties create a missing child object on first read. QueryDocWrapper and
 * QueryJobWrapper sit over one QueryDoc or QueryJob, turn its string fields into numbers, flags
 * and enums, replace nulls with empty strings as they read, and build the select, where, group-by,
 * order-by and parameter parts; QueryJobWrapper also loads and saves the job as an XML file.
 * Results come back as QueryResult objects, gathered by name in a QueryResultReader, and a memory
 * result is copied into a display table through an IResultTranslator, for which DefaultTranslator
 * returns its inputs unchanged apart from XML-encoding field names.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

using AlmeZo.CALLEDOR;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.TMCM.Utilities.WebUtilities;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    /// <summary>
    /// Holds a document's parameters; every member goes through ParameterCollection, which is
    /// created on first access, so callers never see a null collection even while the field is
    /// still null.
    /// </summary>
    [Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ParatemterClause")]
    public class ParameterClause {
        /// <summary>
        /// Serialized as one Parameter element per item directly under the clause element, with no
        /// wrapping collection element; code should use ParameterCollection rather than this field.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type = typeof(Parameter), ElementName = "Parameter", IsNullable = false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ParameterCollection __ParameterCollection;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ParameterCollection ParameterCollection
        {
            get
            {
                // Assigning null through the setter is allowed; the next read replaces it with a
                // new empty collection.
                if (__ParameterCollection == null) __ParameterCollection = new ParameterCollection();
                return __ParameterCollection;
            }
            set
            {
                this.__ParameterCollection = value;
            }
        }
        /// <summary>
        /// DispId -4 is the COM id for a new enumerator; the public GetEnumerator also lets foreach
        /// walk the clause directly, as QueryDocWrapper.Clone does.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-4)]
        public System.Collections.IEnumerator GetEnumerator()
        {
            return this.ParameterCollection.GetEnumerator();
        }

        public Parameter Add(Parameter obj)
        {
            return this.ParameterCollection.Add(obj);
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Parameter this[int index]
        {
            get
            {
                return (Parameter)this.ParameterCollection[index];
            }
        }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int Count
        {
            get
            {
                return ParameterCollection.Count;
            }
        }

        public void Clear()
        {
            this.ParameterCollection.Clear();
        }

        /// <summary>
        /// Looks the item up by position, then removes it by reference, and returns the removed
        /// Parameter.
        /// </summary>
        public Parameter Remove(int index)
        {
            Parameter obj = this.ParameterCollection[index];
            this.ParameterCollection.Remove(obj);
            return obj;
        }
        public void Remove(Object obj)
        {
            this.ParameterCollection.Remove(obj);
        }
    }

	/// <summary>
	/// One named query parameter, stored as the XML attributes name, Value and defaultValue.
	/// </summary>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "Paratemter")]
	public class Parameter {
	    
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "name", DataType = "string")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public string __name;

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public string name {
			get {
				return this.__name;
			}
			set {
				this.__name = value;
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "Value", DataType = "string")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public string __Value;

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public string Value {
			get {
				return this.__Value;
			}
			set {
				this.__Value = value;
			}
		}

        /// <summary>
        /// QueryDocWrapper sets this true when a parameter is added by name only and false when a
        /// value is given with it.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "defaultValue", DataType = "boolean")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool __defaultValue;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DefaultValue
        {
            get
            {
                return this.__defaultValue;
            }
            set
            {
                this.__defaultValue = value;
            }
        }

        /// <summary>
        /// Sets the flag to false, the same as its default, so a Parameter created outside
        /// AddParameter counts as having an explicit value.
        /// </summary>
        public Parameter()
        {
            this.__defaultValue = false;
        }
	}

	/// <summary>
	/// Holds the whole group-by list as one comma-separated string in the value attribute;
	/// QueryDocWrapper.AddGroupByItem builds it, e.g. "A, B".
	/// </summary>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "GroupByClause")]
	public class GroupByClause {
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName="value", DataType="string")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string __value;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string value
        {
			get {
				return this.__value;
			}
			set {
				this.__value = value;
			}
		}
	}

	/// <summary>
	/// Holds the whole order-by list as one comma-separated string of field and direction pairs,
	/// built by QueryDocWrapper.AddOrderByItem or set whole by SetOrderByClause.
	/// </summary>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "OrderByClause")]
	public class OrderByClause {
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName="value", DataType="string")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string __value;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string value
        {
			get {
				return this.__value;
			}
			set {
				this.__value = value;
			}
		}
	}

	/// <summary>
	/// Root type for XML whose top element is NewDataSet holding a single QueryJob; the file load
	/// and save methods below serialize QueryJob itself, not this type.
	/// </summary>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlRootAttribute(ElementName="NewDataSet", IsNullable=false)]
	public class NewDataSet {
		
		/// <summary>
		/// IsNullable=false means a null job is left out of the XML rather than written as an
		/// xsi:nil element.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(QueryJob),ElementName="QueryJob", IsNullable=false)]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public QueryJob __QueryJob;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public QueryJob QueryJob
        {
			get
			{
				// Reading QueryJob on an instance that has none yields a new empty job rather than
				// null.
				if (__QueryJob == null) __QueryJob = new QueryJob();
				return __QueryJob;
			}
			set
			{
				this.__QueryJob = value;
			}
		}
	}

    /// <summary>
    /// Gives typed, null-safe access to one QueryDoc. Most string getters write string.Empty back
    /// into the document when they find null, so merely reading a property changes the document,
    /// and a later SerializeTo can write empty values where there were nulls. The building methods
    /// append to the document's clauses, and every setter writes into the wrapped QueryDoc.
    /// </summary>
    public class QueryDocWrapper
    {
        private QueryDoc m_queryDoc = null;

        public List<CriteriaBrace> BraceList
        {
            get
            {
                return this.QueryDoc.BraceList;
            }
            set
            {
                this.QueryDoc.BraceList = value;
            }

        }

        /// <summary>
        /// Starts with a fresh QueryDoc; NewInstace stays true until a caller sets it.
        /// </summary>
        public QueryDocWrapper()
        {
            this.m_queryDoc = new QueryDoc();
        }

        /// <summary>
        /// Wraps the given document as it is; NewInstace still starts true.
        /// </summary>
        public QueryDocWrapper(QueryDoc doc)
        {
            this.m_queryDoc = doc;
        }

        public QueryDoc QueryDoc
        {
            get
            {
                return this.m_queryDoc;
            }
            set
            {
                this.m_queryDoc = value;
            }
        }

        /// <summary>
        /// Reads and writes the raw __UserGuid field directly rather than a property.
        /// </summary>
        public string UserGuid
        {
            get
            {
                return this.QueryDoc.__UserGuid;
            }
            set
            {
                this.QueryDoc.__UserGuid = value;
            }
        }

        public bool OnlyCALLEDORSelected
        {
            get
            {
                return m_queryDoc.OnlyCALLEDORSelected;
            }
            set
            {
                m_queryDoc.OnlyCALLEDORSelected = value;
            }
        }

        public QueryDoc_ProductScope QueryProductScope
        {
            get
            {
                return m_queryDoc.QueryProductScope;
            }
            set
            {
                m_queryDoc.QueryProductScope = value;
            }
        }

        public string Appendix
        {
            get
            {
                return m_queryDoc.Appendix;
            }
            set
            {
                m_queryDoc.Appendix = value;
            }

        }
        public bool EnableScopeSubscription
        {
            get
            {
                return m_queryDoc.EnableScopeSubscription;
            }
            set
            {
                m_queryDoc.EnableScopeSubscription = value;
            }
        }

        public string CustomizedColumns
        {
            get
            {
                return m_queryDoc.CustomizedColumns;
            }
            set
            {
                m_queryDoc.CustomizedColumns = value;
            }
        }

        /// <summary>
        /// The getter does not read QueryDoc.WFQueryCount; it takes the text after '!' in ViewId.
        /// "V1!25" gives "25", while "V1", "V1!" and "a!b!c" all give string.Empty, because the
        /// split must yield exactly two parts and the second must be non-empty.
        /// </summary>
        public string WFQueryCount
        {
            get
            {
                string[] tmpStr = this.QueryDoc.ViewId.Split('!');
                if (tmpStr.Length == 2 && tmpStr[1] != "")
                    return tmpStr[1];
                return string.Empty;

            }
            // Writes QueryDoc.WFQueryCount, a different member from the ViewId text the getter
            // parses.
            set
            {
                this.QueryDoc.WFQueryCount = value;
            }

        }

        public string ResultType
        {
            get
            {
                return this.QueryDoc.__ResultType;
            }
            set
            {
                this.QueryDoc.__ResultType = value;
            }
        }

        public string Guid
        {
            get { return this.QueryDoc.Guid; }
            set { this.QueryDoc.Guid = value; }
        }

        /// <summary>
        /// A null name is replaced by string.Empty in the document itself before it is returned.
        /// </summary>
        public string Name
        {
            get
            {
                if (this.QueryDoc.name == null)
                    this.QueryDoc.name = string.Empty;
                return this.QueryDoc.name;
            }
            set { this.QueryDoc.name = value; }
        }

        /// <summary>
        /// ViewId may carry a count after '!'; this getter returns only the part before it, so
        /// "V1!25" gives "V1". Text without '!' or with more than one '!' ("a!b!c" splits into
        /// three parts) comes back unchanged, and a null ViewId is first stored as string.Empty.
        /// </summary>
        public string ViewID
        {
            get
            {
                if (this.QueryDoc.ViewId == null)
                    this.QueryDoc.ViewId = string.Empty;
                string[] tmpStr = this.QueryDoc.ViewId.Split('!');
                if (tmpStr.Length == 2)
                    return tmpStr[0];
                return this.QueryDoc.ViewId;

            }
            set
            {
                // The value is stored whole, so assigning "V1!25" sets both the view id read by
                // ViewID and the count read by WFQueryCount.
                this.QueryDoc.ViewId = value;
            }
        }

        public ViewType ViewType
        {
            get
            {
                // Enum.IsDefined with a string matches only an exact, case-sensitive member name,
                // so numeric text such as "1" or a differently cased name falls through to
                // Normalized instead of being parsed. The setter stores the member name, so values
                // set here read back unchanged.
                if (Enum.IsDefined(typeof(ViewType), this.QueryDoc.ViewType))
                    return (ViewType)Enum.Parse(typeof(ViewType), this.QueryDoc.ViewType);

                return ViewType.Normalized;
            }
            set
            {
                this.QueryDoc.ViewType = value.ToString();
            }
        }

        public SelectClause SelectClause
        {
            get
            {
                return QueryDoc.SelectClause;
            }
            set
            {
                this.QueryDoc.SelectClause = value;
            }
        }

        public bool SelectDistinct
        {
            get
            {
                // A null Distinct is stored as "False" in the document first.
                if (this.SelectClause.Distinct == null)
                    this.SelectClause.Distinct = bool.FalseString;
                // bool.Parse accepts "True" or "False" in any case with surrounding spaces, which
                // the setter's value.ToString() always produces, and throws FormatException on any
                // other text such as "1".
                return bool.Parse(this.SelectClause.Distinct);
            }
            set
            {
                this.SelectClause.Distinct = value.ToString();
            }
        }

        /// <summary>
        /// TopN is kept as text: null is stored back as string.Empty and empty reads as 0;
        /// otherwise int.Parse converts it and throws FormatException for non-numeric text or
        /// OverflowException beyond the Int32 range. Setting 0 stores "0", which also reads back as
        /// 0.
        /// </summary>
        public int SelectTopN
        {
            get
            {
                if (this.SelectClause.TopN == null)
                    this.SelectClause.TopN = string.Empty;
                if (this.SelectClause.TopN == string.Empty)
                    return 0;
                return int.Parse(this.SelectClause.TopN);
            }
            set { this.SelectClause.TopN = value.ToString(); }
        }

        public WhereClause WhereClause
        {
            get
            {
                return QueryDoc.WhereClause;
            }
            set
            {
                this.QueryDoc.WhereClause = value;
            }

        }

        /// <summary>
        /// Read-only view of the group-by text that replaces null with string.Empty in the
        /// document; AddGroupByItem relies on the empty result to detect the first item.
        /// </summary>
        public string GroupByClause
        {
            get
            {
                if (this.QueryDoc.GroupByClause.value == null)
                    this.QueryDoc.GroupByClause.value = string.Empty;
                return this.QueryDoc.GroupByClause.value;
            }
        }

        /// <summary>
        /// Read-only view of the order-by text that replaces null with string.Empty in the
        /// document; AddOrderByItem relies on the empty result to detect the first item.
        /// </summary>
        public string OrderByClause
        {
            get
            {
                if (this.QueryDoc.OrderByClause.value == null)
                    this.QueryDoc.OrderByClause.value = string.Empty;
                return this.QueryDoc.OrderByClause.value;
            }
        }

        public ParameterClause ParameterClause
        {
            get
            {
                return this.QueryDoc.ParameterClause;
            }
            set
            {
                this.QueryDoc.ParameterClause = value;
            }
        }

        public string ReferenceKey
        {
            get
            {
                return QueryDoc.ReferenceKey;
            }
            set
            {
                QueryDoc.ReferenceKey = value;
            }
        }

        public FunctionType FunctionType
        {
            get
            {
                return QueryDoc.FunctionType;
            }
            set
            {
                QueryDoc.FunctionType = value;
            }
        }

        public TargetType TargetType
        {
            get
            {
                return QueryDoc.TargetType;
            }
            set
            {
                QueryDoc.TargetType = value;
            }
        }
        /// <summary>
        /// Starts true for every wrapper, including those made by Clone and AddQueryDoc; only the
        /// NewInstace setter changes it, and since it lives in the wrapper and not the QueryDoc it
        /// is not serialized.
        /// </summary>
        private bool m_newInstace = true;

        public bool UserSelection
        {
            get
            {
                return QueryDoc.UserSelection;
            }
            set
            {
                QueryDoc.UserSelection = value;
            }
        }

        public bool NewInstace
        {
            get
            {
                return m_newInstace;
            }
            set
            {
                m_newInstace = value;
            }
        }

        /// <summary>
        /// Builds a new QueryDoc member by member rather than by serializing: scalar fields are
        /// assigned, and new where, select and parameter clauses are filled by adding each
        /// Criterion, SelectField and Parameter of the source in order. Members not assigned here,
        /// such as Appendix, CustomizedColumns, QueryProductScope, EnableScopeSubscription,
        /// BraceList and ResultType, keep whatever a new QueryDoc starts with.
        /// </summary>
        public QueryDocWrapper Clone()
        {
            QueryDoc queryDoc = new QueryDoc();
            queryDoc.__ViewId = this.m_queryDoc.__ViewId;
            queryDoc.__ViewType = this.m_queryDoc.__ViewType;
            queryDoc.__UserGuid = this.m_queryDoc.__UserGuid;
            queryDoc.__name = this.m_queryDoc.__name;
            queryDoc.__Guid = this.m_queryDoc.__Guid;
            queryDoc.__ReferenceKey = this.m_queryDoc.ReferenceKey;
            queryDoc.__WhereClause = new WhereClause();
            foreach (Criterion criterion in this.m_queryDoc.WhereClause)
            {
                queryDoc.WhereClause.Add(criterion);
            }

            // Distinct and TopN are copied as raw strings, so a null stays null instead of being
            // normalized the way SelectDistinct and SelectTopN do on read.
            queryDoc.__SelectClause = new SelectClause();
            queryDoc.__SelectClause.__Distinct = this.m_queryDoc.SelectClause.__Distinct;
            queryDoc.__SelectClause.__TopN = this.m_queryDoc.SelectClause.__TopN;
            foreach (SelectField selField in this.m_queryDoc.SelectClause)
            {
                queryDoc.__SelectClause.Add(selField);
            }

            queryDoc.__ParameterClause = new ParameterClause();
            foreach (Parameter para in this.m_queryDoc.ParameterClause)
            {
                queryDoc.__ParameterClause.Add(para);
            }

            queryDoc.__OrderByClause = new OrderByClause();
            // The order-by and group-by texts are copied into the clone's own clause objects, so
            // adding items to one document leaves the other as it was.
            queryDoc.__OrderByClause.__value = this.m_queryDoc.__OrderByClause?.__value;

            queryDoc.__GroupByClause = new GroupByClause();
            queryDoc.__GroupByClause.__value = this.m_queryDoc.__GroupByClause?.__value;

            QueryDocWrapper by_wrapper = new QueryDocWrapper(queryDoc);
            // OnlyCALLEDORSelected is set through the new wrapper, which writes straight into the
            // new QueryDoc.
            by_wrapper.OnlyCALLEDORSelected = this.m_queryDoc.OnlyCALLEDORSelected;
            // FunctionType, TargetType and UserSelection are set on the new document itself; the
            // returned wrapper has NewInstace true.
            queryDoc.FunctionType = this.m_queryDoc.FunctionType;
            queryDoc.TargetType = this.m_queryDoc.TargetType;
            queryDoc.UserSelection = this.m_queryDoc.UserSelection;
            return by_wrapper;
        }

        /// <summary>
        /// Writes only this document, with QueryDoc as the root type. FileMode.Create replaces any
        /// existing file at the path. Every exception, from opening the file or from serializing,
        /// is caught, its message written to the console and false returned; a file created before
        /// the failure stays behind with partial or no content.
        /// </summary>
        public bool SerializeTo(string filePath)
        {
            bool ret = true;
            System.IO.FileStream fileStream = null;
            try
            {
                fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Create);
                System.Xml.Serialization.XmlSerializer serizalizer = new System.Xml.Serialization.XmlSerializer(typeof(QueryDoc));
                serizalizer.Serialize(fileStream, this.QueryDoc);
            }
            catch (Exception e)
            {
                ret = false;
                Console.WriteLine(e.Message);
            }
            finally
            {
                // Closing in finally releases the file handle on success and on failure; the null
                // check covers a failure in the FileStream constructor.
                if (fileStream != null)
                    fileStream.Close();
            }
            return ret;
        }
        #region Building Methods

        /// <summary>
        /// Every overload ends in the private four-argument AddSelectField, which fills the parts
        /// not given with empty strings; a fixed-value field therefore has an empty FieldID and a
        /// plain field an empty FixedValue.
        /// </summary>
        public SelectField AddSelectField(String fieldID)
        {
            return AddSelectField(fieldID, "", "", "");
        }

        public SelectField AddSelectField(String fieldID, String functorID, String aliasName)
        {
            return AddSelectField(fieldID, functorID, aliasName, "");
        }

        public SelectField AddFixedValueField(String fixedValue, String aliasName)
        {
            return AddSelectField("", "", aliasName, fixedValue);
        }

        public SelectField AddFixedValueField(String fixedValue, String functorID, String aliasName)
        {
            return AddSelectField("", functorID, aliasName, fixedValue);
        }

        public SelectField AddSelectField(SelectField field)
        {
            return this.SelectClause.Add(field);
        }

        public void ClearSelectField()
        {
            this.SelectClause.Clear();
        }

        public Criterion AddCriterion(Criterion criterion)
        {
            return this.WhereClause.Add(criterion);
        }

        /// <summary>
        /// Appends to the comma-separated group-by text: starting empty, adding "A" then "B" gives
        /// "A" and then "A, B". Items are not checked for duplicates, so adding "A" twice gives "A,
        /// A".
        /// </summary>
        public void AddGroupByItem(String fieldID)
        {
            if (this.GroupByClause == String.Empty)
            {
                this.QueryDoc.GroupByClause.value = fieldID;
                return;
            }
            this.QueryDoc.GroupByClause.value = this.QueryDoc.GroupByClause.value + ", " + fieldID;
            return;

        }

        /// <summary>
        /// Each item is fieldID, a space and the enum member name of type, so two calls give "F1 X,
        /// F2 Y" where X and Y are those names. Text set by SetOrderByClause is appended to in the
        /// same way.
        /// </summary>
        public void AddOrderByItem(String fieldID, OrderByClauseType type)
        {
            if (this.OrderByClause == String.Empty)
            {
                this.QueryDoc.OrderByClause.value = fieldID + " " + type.ToString();
                return;
            }
            this.QueryDoc.OrderByClause.value = this.QueryDoc.OrderByClause.value + ", " + fieldID + " " + type.ToString();
            return;
        }

        /// <summary>
        /// Replaces the whole order-by text without checking it; null is accepted and becomes
        /// string.Empty on the next read of OrderByClause.
        /// </summary>
        public void SetOrderByClause(String orderByClause)
        {
            this.QueryDoc.OrderByClause.value = orderByClause;
        }

        /// <summary>
        /// A parameter added by name only gets an empty Value and DefaultValue true, while the
        /// two-argument overload sets DefaultValue false even when value is empty.
        /// </summary>
        public Parameter AddParameter(String name)
        {
            Parameter obj = new Parameter();
            obj.name = name;
            obj.Value = "";
            obj.DefaultValue = true;
            return AddParameter(obj);
        }

        public Parameter AddParameter(String name, String value)
        {
            Parameter obj = new Parameter();
            obj.name = name;
            obj.Value = value;
            obj.DefaultValue = false;
            return AddParameter(obj);
        }

        /// <summary>
        /// Returns whatever ParameterClause.Add returns for the parameter.
        /// </summary>
        public Parameter AddParameter(Parameter para)
        {
            return this.ParameterClause.Add(para);
        }
        #endregion Building Methods

        #region Private Methods

        private SelectField AddSelectField(String fieldID, String functorID, String aliasName, String fixedValue)
        {
            SelectField field = new SelectField();
            field.FieldID = fieldID;
            field.FunctorID = functorID;
            field.AliasName = aliasName;
            field.FixedValue = fixedValue;
            return AddSelectField(field);
        }
        #endregion Private Methods
    }

    /// <summary>
    /// Gives typed access to a QueryJob: its database profile, result serializer and XlsExportInfo
    /// settings, and the set of QueryDoc documents it holds. As in QueryDocWrapper, most string
    /// getters store string.Empty back when they find null, and the job can be loaded from or saved
    /// to an XML file.
    /// </summary>
    public class QueryJobWrapper
    {
        private QueryJob queryJob;

        public QueryJobWrapper()
        {
            queryJob = new QueryJob();
        }

        /// <summary>
        /// Sets the raw __JobID field on the new job, bypassing the JobID property.
        /// </summary>
        public QueryJobWrapper(String jobId)
        {
            queryJob = new QueryJob();
            queryJob.__JobID = jobId;
        }

        public QueryJobWrapper(QueryJob job)
        {
            queryJob = job;
        }

        /// <summary>
        /// Filled lazily by the ITranslator getter; null until first read unless a caller assigns
        /// one.
        /// </summary>
        private IResultTranslator m_ITranslator;

        public QueryJob QueryJob
        {
            get
            {
                return queryJob;
            }
            set
            {
                this.queryJob = value;
            }
        }

        public string DBProfile_ConnectionString
        {
            get
            {
                // Null is stored back as string.Empty; the serializer, XlsExportInfo and JobID
                // getters below follow the same pattern.
                if (this.QueryJob.DBProfile.ConnectionString == null)
                    this.QueryJob.DBProfile.ConnectionString = string.Empty;
                return this.QueryJob.DBProfile.ConnectionString;
            }
            set
            {
                this.QueryJob.DBProfile.ConnectionString = value;
            }
        }

        public string DBProfile_ProviderName
        {
            get
            {
                if (this.QueryJob.DBProfile.ProviderName == null)
                    this.QueryJob.DBProfile.ProviderName = string.Empty;
                return this.QueryJob.DBProfile.ProviderName;
            }
            set
            {
                this.QueryJob.DBProfile.ProviderName = value;
            }
        }

        /// <summary>
        /// Maps the stored type text to ResultSerializeType in three cases: null or empty gives
        /// None, an exact member name is parsed, and any other text, such as a misspelled or
        /// numeric value, gives NoSupport.
        /// </summary>
        public ResultSerializeType ResultSerializerType
        {
            get
            {
                if (this.QueryJob.ResultSerializer.Type == null || this.QueryJob.ResultSerializer.Type == String.Empty)
                    return ResultSerializeType.None;

                if (Enum.IsDefined(typeof(ResultSerializeType), this.QueryJob.ResultSerializer.Type))
                    return (ResultSerializeType)Enum.Parse(typeof(ResultSerializeType), this.QueryJob.ResultSerializer.Type);

                return ResultSerializeType.NoSupport;
            }
            set
            {
                this.QueryJob.ResultSerializer.Type = value.ToString();
            }
        }

        public string ResultSerializerFilePath
        {
            get
            {
                if (this.QueryJob.ResultSerializer.FilePath == null)
                    this.QueryJob.ResultSerializer.FilePath = String.Empty;
                return this.QueryJob.ResultSerializer.FilePath;
            }
            set
            {
                this.QueryJob.ResultSerializer.FilePath = value;
            }
        }

        public string SerializerClassName
        {
            get
            {
                if (this.QueryJob.ResultSerializer.ClassName == null)
                    this.QueryJob.ResultSerializer.ClassName = String.Empty;
                return this.QueryJob.ResultSerializer.ClassName;
            }
            set
            {
                this.QueryJob.ResultSerializer.ClassName = value;
            }
        }

        public string SerializerLibPath
        {
            get
            {
                if (this.QueryJob.ResultSerializer.LibPath == null)
                    this.QueryJob.ResultSerializer.LibPath = string.Empty;
                return this.QueryJob.ResultSerializer.LibPath;
            }
            set
            {
                this.QueryJob.ResultSerializer.LibPath = value;
            }
        }

        public string XlsExportInfoRange
        {
            get
            {
                if (this.QueryJob.XlsExportInfo.Range == null)
                    this.QueryJob.XlsExportInfo.Range = string.Empty;
                return this.QueryJob.XlsExportInfo.Range;
            }
            set
            {
                this.QueryJob.XlsExportInfo.Range = value;
            }
        }

        public string XlsExportInfoTemplatePath
        {
            get
            {
                if (this.QueryJob.XlsExportInfo.TemplatePath == null)
                    this.QueryJob.XlsExportInfo.TemplatePath = String.Empty;
                return this.QueryJob.XlsExportInfo.TemplatePath;
            }
            set
            {
                this.QueryJob.XlsExportInfo.TemplatePath = value;
            }
        }

        /// <summary>
        /// Counts the documents in QueryDocSet at the moment of reading; there is no setter.
        /// </summary>
        public int DocumentCount
        {
            get
            {
                return this.QueryJob.QueryDocSet.Count;
            }
        }

        public string JobID
        {
            get
            {
                if (this.QueryJob.JobID == null)
                    this.QueryJob.JobID = string.Empty;
                return this.QueryJob.JobID;
            }
            set
            {
                this.QueryJob.JobID = value;
            }

        }

        /// <summary>
        /// A null m_ITranslator is replaced with a new DefaultTranslator on read, so assigning null
        /// resets the wrapper to the default translator.
        /// </summary>
        public IResultTranslator ITranslator
        {
            get
            {
                if (m_ITranslator == null)
                    m_ITranslator = new DefaultTranslator();
                return m_ITranslator;
            }
            set
            {
                m_ITranslator = value;
            }
        }

        /// <summary>
        /// Loads a job whose root element is QueryJob, not NewDataSet. On any failure, including a
        /// missing file under FileMode.Open, malformed XML or XML that does not match QueryJob, it
        /// writes the message to the console and returns null instead of throwing.
        /// </summary>
        public static QueryJobWrapper DeserializeFrom(string filePath)
        {
            QueryJob jobData = null;
            System.IO.FileStream fileStream = null;
            try
            {
                fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Open);
                System.Xml.Serialization.XmlSerializer serizalizer = new System.Xml.Serialization.XmlSerializer(typeof(QueryJob));
                System.Xml.XmlReaderSettings readerSettings = new System.Xml.XmlReaderSettings();
                // Prohibiting DTDs and clearing the resolver stop the reader from processing
                // document type declarations or fetching external resources named in the file; a
                // file that contains a DTD fails to load and the method returns null.
                readerSettings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(fileStream, readerSettings))
                {
                    // The using disposes the reader; the finally below still closes the underlying
                    // stream.
                    jobData = (QueryJob)serizalizer.Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
            }
            return new QueryJobWrapper(jobData);
        }

        /// <summary>
        /// Loads a job, then replaces each of its documents with the version registered through
        /// CustomViewTable. Each document is inserted as a Public custom view with the negation of
        /// oneTime as its flag, and the returned text is used as the view id to read the document
        /// back by its user guid.
        /// </summary>
        public static QueryJobWrapper DeserializeFromEx(string filePath, bool oneTime, UIMetaQuery uiMeta, IConnectionString connStr)
        {
            QueryJobWrapper jobData = DeserializeFrom(filePath);
            // The wrappers are taken before QueryDocSet is cleared, so the loop still has the
            // loaded documents while the set is refilled.
            List<QueryDocWrapper> lstWrapper = jobData.GetAllQueryDocWrapper();
            jobData.QueryJob.QueryDocSet.Clear();
            foreach (QueryDocWrapper docWrapper in lstWrapper)
            {
                string strViewId = CustomViewTable.InsertCustomView(docWrapper, !oneTime, ResourceACLType.Public, connStr);
                QueryDocWrapper retDocWrapper = CustomViewTable.GetUIUsedCustomViewByID(docWrapper.UserGuid, strViewId, connStr);
                // A document that cannot be read back is dropped, so the returned job can hold
                // fewer documents than the file; those that remain keep the file's order.
                if (retDocWrapper != null)
                {
                    jobData.QueryJob.QueryDocSet.Add(retDocWrapper.QueryDoc);
                }
            }

            return jobData;
        }

        /// <summary>
        /// Same pattern as QueryDocWrapper.SerializeTo, but for the whole job with QueryJob as
        /// root, which DeserializeFrom reads back; failures are written to the console and return
        /// false.
        /// </summary>
        public bool SerializeTo(string filePath)
        {
            bool ret = true;
            System.IO.FileStream fileStream = null;
            try
            {
                fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Create);
                System.Xml.Serialization.XmlSerializer serizalizer = new System.Xml.Serialization.XmlSerializer(typeof(QueryJob));
                serizalizer.Serialize(fileStream, this.QueryJob);
            }
            catch (Exception e)
            {
                ret = false;
                Console.WriteLine(e.Message);
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
            }
            return ret;
        }

        /// <summary>
        /// Only sets the two profile strings; nothing here checks or opens the connection.
        /// </summary>
        public void SetDBProfile(string connStr, string providerName)
        {
            DBProfile_ConnectionString = connStr;
            DBProfile_ProviderName = providerName;
        }

        /// <summary>
        /// Wraps a new, empty QueryDoc with the given name and adds it to the job.
        /// </summary>
        public QueryDocWrapper AddQueryDoc(string docName)
        {
            QueryDocWrapper docWrapper = new QueryDocWrapper();
            docWrapper.Name = docName;
            return AddQueryDoc(docWrapper);
        }

        /// <summary>
        /// Returns a new wrapper around the document that QueryDocSet.Add returns, not the wrapper
        /// passed in, so the result has NewInstace true whatever the argument had.
        /// </summary>
        public QueryDocWrapper AddQueryDoc(QueryDocWrapper docWrapper)
        {
            return new QueryDocWrapper(queryJob.QueryDocSet.Add(docWrapper.QueryDoc));
        }

        /// <summary>
        /// Creates fresh wrappers on every call, in QueryDocSet order; each item is cast to
        /// QueryDoc, so an item of any other type throws InvalidCastException.
        /// </summary>
        public List<QueryDocWrapper> GetAllQueryDocWrapper()
        {
            List<QueryDocWrapper> lstWrapper = new List<QueryDocWrapper>();
            foreach (object queryDoc in this.QueryJob.QueryDocSet)
            {
                lstWrapper.Add(new QueryDocWrapper((QueryDoc)queryDoc));
            }
            return lstWrapper;
        }
    }

    /// <summary>
    /// Holds one named result either in memory as a DataTable or as a file path, plus size and
    /// timing figures set by the caller. The constructors are private, so a result is made only
    /// through CreateMemoryResult or CreateFileResult, which fix ResultType for good; sizes and
    /// times start at 0, IsFullResult at true and BaseViewId at null.
    /// </summary>
    public class QueryResult
    {
        private QueryResultType m_resultType;
        private string m_docName;
        private DataTable m_resultTable;
        private string m_resultFilePath;
        private bool m_isFullResult;
        private int m_actualSize;
        private int m_expectedSize;
        private int m_maxquerySzie;
        private double m_queryTime;
        private double m_resultRenderTime;
        private double m_queryCountTime;
        private string m_baseViewId;

        /// <summary>
        /// Memory form: keeps the table and sets FilePath to string.Empty.
        /// </summary>
        private QueryResult(string resultName, QueryResultType type, DataTable resultTbl)
        {
            m_resultType = type;
            m_docName = resultName;
            m_resultTable = resultTbl;
            m_resultFilePath = string.Empty;
            m_actualSize = 0;
            m_expectedSize = 0;
            m_queryTime = 0;
            m_maxquerySzie = 0;
            m_resultRenderTime = 0;
            m_queryCountTime = 0;
            m_isFullResult = true;
        }

        /// <summary>
        /// File form: keeps the path and leaves the table null, which is why GetResultTable refuses
        /// file results.
        /// </summary>
        private QueryResult(string resultName, QueryResultType type, string resultFilePath)
        {
            m_resultType = type;
            m_docName = resultName;
            m_resultFilePath = resultFilePath;
            m_resultTable = null;
            m_actualSize = 0;
            m_expectedSize = 0;
            m_maxquerySzie = 0;
            m_queryTime = 0;
            m_resultRenderTime = 0;
            m_queryCountTime = 0;
            m_isFullResult = true;
        }

        public static QueryResult CreateMemoryResult(string resultName, DataTable resultTbl)
        {
            return new QueryResult(resultName, QueryResultType.MemoryResult, resultTbl);
        }

        public static QueryResult CreateFileResult(string resultName, string filePath)
        {
            return new QueryResult(resultName, QueryResultType.FileResult, filePath);
        }

        public QueryResultType ResultType
        {
            get
            {
                return m_resultType;
            }
        }

        public string Name
        {
            get
            {
                return m_docName;
            }
        }

        public string FilePath
        {
            get
            {
                return m_resultFilePath;
            }
        }

        public string BaseViewId
        {
            get
            {
                return m_baseViewId;
            }
            set
            {
                m_baseViewId = value;
            }
        }

        /// <summary>
        /// Starts true; nothing in this class changes it apart from the setter.
        /// </summary>
        public bool IsFullResult
        {
            get
            {
                return m_isFullResult;
            }
            set
            {
                m_isFullResult = value;
            }
        }

        public int ExpectedSize
        {
            get
            {
                return this.m_expectedSize;
            }
            set
            {
                this.m_expectedSize = value;
            }
        }
        
        public int MaxQuerySize
        {
            get
            {
                return this.m_maxquerySzie;
            }
            set
            {
                this.m_maxquerySzie = value;
            }
        }
        
        public int ActualSize
        {
            get
            {
                return m_actualSize;
            }
            set
            {
                m_actualSize = value;
            }
        }

        public double QueryTime
        {
            get
            {
                return this.m_queryTime;
            }
            set
            {
                this.m_queryTime = value;
            }
        }

        public double ResultRenderTime
        {
            get
            {
                return this.m_resultRenderTime;
            }
            set
            {
                this.m_resultRenderTime = value;
            }
        }

        public double QueryCountTime
        {
            get
            {
                return this.m_queryCountTime;
            }
            set
            {
                this.m_queryCountTime = value;
            }
        }

        /// <summary>
        /// Uses a new DefaultTranslator, so captions are XML-encoded field names while column types
        /// and values are copied unchanged, since that translator marks no field as translatable.
        /// </summary>
        public DataTable GetResultTable()
        {
            return GetResultTable(new DefaultTranslator());
        }

        /// <summary>
        /// Builds a new table and leaves the stored one untouched: the table name and each caption
        /// come from the translator, and columns the translator marks as translatable become string
        /// columns whose values are replaced by display text. Other columns keep their type and
        /// values. Throws AdHocQueryException for a file result.
        /// </summary>
        public DataTable GetResultTable(IResultTranslator translator)
        {
            DataTable dt_trans = new DataTable();

            if (this.m_resultType == QueryResultType.MemoryResult)
            {
                dt_trans.TableName = translator.GetViewDisplayNameById(this.m_resultTable.TableName);

                // boolList records, per column position, whether that column is translated;
                // columns go into dt_trans in the same order as the source, so boolList[i] and
                // column i line up in the row loop.
                List<bool> boolList = new List<bool>();
                foreach (DataColumn column in this.m_resultTable.Columns)
                {
                    using (DataColumn col_trans = new DataColumn(column.ColumnName))
                    {
                        col_trans.Caption = translator.GetFieldDisplayNameById(col_trans.ColumnName);
                        bool needTrans = translator.IsTranslatableField(col_trans.ColumnName);
                        boolList.Add(needTrans);
                        if (needTrans)
                        {
                            // A translated column has to be a string column because the translator
                            // returns display text, which need not fit the source column's type.
                            col_trans.DataType = Type.GetType("System.String");
                        }
                        else
                        {
                            col_trans.DataType = column.DataType;
                        }
                        dt_trans.Columns.Add(col_trans);
                    }
                }

                foreach (DataRow row in this.m_resultTable.Rows)
                {
                    DataRow row_trans = dt_trans.NewRow();
                    for (int i = 0; i < this.m_resultTable.Columns.Count; i++)
                    {
                        if (boolList[i])
                        {
                            String retString = string.Empty;
                            // Boolean values are turned into "1" or "0" before translation, so
                            // translators look up booleans by those strings and not by "True" or
                            // "False". A DBNull in a boolean column is passed as an empty string.
                            if (this.m_resultTable.Columns[i].DataType == Type.GetType("System.Boolean"))
                                retString = row.IsNull(i) ? string.Empty : Convert.ToInt32(row[i]).ToString();
                            else
                                retString = row[i].ToString();
                            // In a non-boolean column a DBNull value becomes string.Empty through
                            // ToString, so the translator receives empty text rather than null.
                            row_trans[i] = translator.GetValueDisplayNameByValue(this.m_resultTable.Columns[i].ColumnName, retString);                        
                        }
                        else
                        {
                            // Untranslated values, DBNull included, are copied as they are into a
                            // column of the same type.
                            row_trans[i] = row[i];
                        }
                    }
                    dt_trans.Rows.Add(row_trans);
                }
            }
            else
            {
                throw new AdHocQueryException("Error: you can't do table translation on a file mode result.");
            }
            return dt_trans;
        }
    }

    /// <summary>
    /// Collects the results of one job, keyed by each QueryResult's Name, together with a success
    /// flag and the name and reason of a failed document, which callers set; a new reader starts as
    /// succeeded with empty failure fields.
    /// </summary>
    public class QueryResultReader
    {
        private System.Collections.Hashtable resultCollection;
        private string jobID;
        private bool jobSucceed;
        private string failDocName;
        private string failReason;

        public QueryResultReader(string jobID)
        {
            this.jobID = jobID;
            this.resultCollection = new Hashtable();
            this.jobSucceed = true;
            this.failDocName = string.Empty;
            this.failReason = string.Empty;
        }

        public int QueryResultNumber
        {
            get
            {
                return this.resultCollection.Count;
            }
        }

        public bool Succeed
        {
            get
            {
                return this.jobSucceed;
            }
            set
            {
                this.jobSucceed = value;
            }
        }

        public String FailDocumentName
        {
            get
            {
                return this.failDocName;
            }
            set
            {
                this.failDocName = value;
            }
        }

        public String FailReason
        {
            get
            {
                return this.failReason;
            }
            set
            {
                this.failReason = value;
            }
        }

        /// <summary>
        /// Exposes the live Hashtable, so changes made through it affect this reader directly.
        /// </summary>
        public Hashtable Results
        {
            get
            {
                return resultCollection;
            }
        }

        /// <summary>
        /// Hashtable.Add throws ArgumentException when a result with the same name is already
        /// present and ArgumentNullException when the name is null, so each name can be added only
        /// once.
        /// </summary>
        public void AddResult(QueryResult result)
        {
            this.resultCollection.Add(result.Name, result);
        }

        /// <summary>
        /// The Hashtable indexer returns null for a missing key, so an unknown name yields a null
        /// QueryResult instead of an exception.
        /// </summary>
        public QueryResult GetResultByName(string resultName)
        {
            return (QueryResult)this.resultCollection[resultName];
        }

        public void ClearAllResult()
        {
            this.resultCollection.Clear();
        }
    }

    /// <summary>
    /// The fallback translator: every lookup returns its input unchanged, except that field names
    /// are XML-encoded, and no field counts as translatable.
    /// </summary>
    public class DefaultTranslator : IResultTranslator
    {
        #region IResultTranslator 成员

        public string GetViewDisplayNameById(string viewId)
        {
            return viewId;
        }

        public string GetFieldDisplayNameById(string fieldId)
        {
            // Field ids become column captions in GetResultTable; encoding them keeps characters
            // such as < and & from being read as markup where a caption is shown.
            return Microsoft.Security.Application.AntiXss.XmlEncode(fieldId);
        }

        public string GetValueDisplayNameById(string valueId)
        {
            return valueId;
        }

        public string GetValueDisplayNameByValue(string fieldId, string name)
        {
            return name;
        }

        public bool IsTranslatableField(string fieldId)
        {
            // Returning false means GetResultTable never calls GetValueDisplayNameByValue on this
            // translator and copies every value unchanged.
            return false;
        }
        #endregion

        #region IResultTranslator 成员

        public string GetCategoryDisplayNameById(string cateId)
        {
            return cateId;
        }

        #endregion

        #region IResultTranslator 成员


        public string GetDataviewDisplayNameById(string strDataViewID)
        {
            return strDataViewID;
        }

        #endregion

        #region IResultTranslator 成员


        public string GetTimeRangeDisplayNameById(string strTimeRangeID)
        {
            return strTimeRangeID;
        }

        #endregion

        #region IResultTranslator 成员

        public string GetProductTypeDisplayNameById(string strProductType)
        {
            return strProductType;
        }

        #endregion

        #region IResultTranslator Members


        public string GetOperatorDisplayNameById(string strOpID)
        {
            return strOpID;
        }

        #endregion

        #region IResultTranslator 成员


        public string GetValidatorMessage(string strMessageID)
        {
            return strMessageID;
        }

        #endregion
    }
}
