// The query-document classes (xsd.exe style, as their callers use them): no part holds them, so
// they are written from QueryDoc.cs, QueryDocTransformer, TSQLQueryCommandCreator and AdHocQuery.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    /// <summary>A typed list whose Add returns the item (the shape XmlSerializer and the callers use).</summary>
    [Serializable]
    public class ItemCollection<T> : CollectionBase
    {
        public T Add(T obj) { List.Add(obj); return obj; }
        public T this[int index] { get { return (T)List[index]; } }
        public void Remove(object obj) { List.Remove(obj); }
    }

    [Serializable] public class ParameterCollection : ItemCollection<Parameter> { }
    [Serializable] public class CriterionCollection : ItemCollection<Criterion> { }
    [Serializable] public class SelectFieldCollection : ItemCollection<SelectField> { }
    [Serializable] public class QueryDocCollection : ItemCollection<QueryDoc> { }

    [Serializable]
    public class SelectField
    {
        [XmlAttribute("FieldID")] public string __FieldID = "";
        [XmlAttribute("FunctorID")] public string __FunctorID = "";
        [XmlAttribute("AliasName")] public string __AliasName = "";
        [XmlAttribute("FixedValue")] public string __FixedValue = "";
        [XmlIgnore] public string FieldID { get { return __FieldID; } set { __FieldID = value; } }
        [XmlIgnore] public string FunctorID { get { return __FunctorID; } set { __FunctorID = value; } }
        [XmlIgnore] public string AliasName { get { return __AliasName; } set { __AliasName = value; } }
        [XmlIgnore] public string FixedValue { get { return __FixedValue; } set { __FixedValue = value; } }
    }

    [Serializable]
    public class SelectClause
    {
        [XmlAttribute("Distinct")] public string __Distinct;
        [XmlAttribute("TopN")] public string __TopN;
        [XmlElement("SelectField")] public SelectFieldCollection __SelectFieldCollection = new SelectFieldCollection();
        [XmlIgnore] public string Distinct { get { return __Distinct; } set { __Distinct = value; } }
        [XmlIgnore] public string TopN { get { return __TopN; } set { __TopN = value; } }
        [XmlIgnore] public int Count { get { return __SelectFieldCollection.Count; } }
        [XmlIgnore] public SelectField this[int index] { get { return __SelectFieldCollection[index]; } }
        public SelectField Add(SelectField obj) { return __SelectFieldCollection.Add(obj); }
        public void Clear() { __SelectFieldCollection.Clear(); }
        public IEnumerator GetEnumerator() { return __SelectFieldCollection.GetEnumerator(); }
    }

    /// <summary>One condition; its values are kept as one string in QueryCriteriaValueCodec form.</summary>
    [Serializable]
    public class Criterion
    {
        [XmlAttribute("Guid")] public string __Guid;
        [XmlAttribute("FieldId")] public string __FieldId;
        [XmlAttribute("OperatorID")] public string __OperatorID;
        [XmlAttribute("Value")] public string __Value;
        [XmlAttribute("FieldType")] public string __FieldType;
        [XmlAttribute("CriterionType")] public string __CriterionType;
        [XmlAttribute("MatchCondition")] public string __MatchCondition;
        [XmlIgnore] public string Guid { get { return __Guid; } set { __Guid = value; } }
        [XmlIgnore] public string FieldId { get { return __FieldId; } set { __FieldId = value; } }
        [XmlIgnore] public string OperatorID { get { return __OperatorID; } set { __OperatorID = value; } }
        [XmlIgnore] public string FieldType { get { return __FieldType; } set { __FieldType = value; } }
        [XmlIgnore] public string CriterionType { get { return __CriterionType; } set { __CriterionType = value; } }
        [XmlIgnore] public string MatchCondition { get { return __MatchCondition; } set { __MatchCondition = value; } }
        [XmlIgnore] public string encodedValue { get { return __Value; } set { __Value = value; } }

        public void SetValue(string value) { __Value = QueryCriteriaValueCodec.Encode(value); }
        public void SetValue(string[] values) { __Value = QueryCriteriaValueCodec.Encode(values); }
        public string[] GetValues() { return string.IsNullOrEmpty(__Value) ? new string[0] : QueryCriteriaValueCodec.Decode(__Value); }
        /// <summary>Each value may list several node GUIDs separated by commas.</summary>
        public string[] GetSelectedNodesValues() { return GetValues().SelectMany(v => v.Split(',')).ToArray(); }
        public string DumpInformation()
        {
            return string.Format("Guid={0}, FieldId={1}, OperatorID={2}, Value={3}, FieldType={4}, CriterionType={5}, MatchCondition={6}",
                Guid, FieldId, OperatorID, __Value, FieldType, CriterionType, MatchCondition);
        }
    }

    [Serializable]
    public class WhereClause
    {
        [XmlElement("Criterion")] public CriterionCollection __CriterionCollection = new CriterionCollection();
        [XmlIgnore] public CriterionCollection CriterionCollection { get { return __CriterionCollection; } set { __CriterionCollection = value; } }
        [XmlIgnore] public int Count { get { return __CriterionCollection.Count; } }
        public Criterion Add(Criterion obj) { return __CriterionCollection.Add(obj); }
        public void Clear() { __CriterionCollection.Clear(); }
        public IEnumerator GetEnumerator() { return __CriterionCollection.GetEnumerator(); }
    }

    /// <summary>A bracketed group of criteria, joined to the groups before it by Match.</summary>
    public class CriteriaBrace
    {
        public CriterionCollection CriteriaList = new CriterionCollection();
        public CriteriaMatchCondition Match = CriteriaMatchCondition.AND;
    }

    [Serializable]
    [XmlRoot("QueryDoc")]
    public class QueryDoc
    {
        [XmlAttribute("Guid")] public string __Guid;
        [XmlAttribute("name")] public string __name;
        [XmlAttribute("ViewId")] public string __ViewId;
        [XmlAttribute("ViewType")] public string __ViewType;
        [XmlAttribute("UserGuid")] public string __UserGuid;
        [XmlAttribute("ReferenceKey")] public string __ReferenceKey;
        [XmlAttribute("ResultType")] public string __ResultType;
        [XmlElement("SelectClause")] public SelectClause __SelectClause;
        [XmlElement("WhereClause")] public WhereClause __WhereClause;
        [XmlElement("GroupByClause")] public GroupByClause __GroupByClause;
        [XmlElement("OrderByClause")] public OrderByClause __OrderByClause;
        [XmlElement("ParameterClause")] public ParameterClause __ParameterClause;

        [XmlAttribute] public string WFQueryCount;
        [XmlAttribute] public bool OnlyCALLEDORSelected;
        [XmlAttribute] public QueryDoc_ProductScope QueryProductScope;
        [XmlAttribute] public string Appendix;
        [XmlAttribute] public bool EnableScopeSubscription;
        [XmlAttribute] public string CustomizedColumns;
        [XmlAttribute] public FunctionType FunctionType;
        [XmlAttribute] public TargetType TargetType;
        [XmlAttribute] public bool UserSelection;
        /// <summary>Built by QueryDocTransformer for one run; not saved.</summary>
        [XmlIgnore] public List<CriteriaBrace> BraceList = new List<CriteriaBrace>();

        [XmlIgnore] public string Guid { get { return __Guid; } set { __Guid = value; } }
        [XmlIgnore] public string name { get { return __name; } set { __name = value; } }
        [XmlIgnore] public string ViewId { get { return __ViewId; } set { __ViewId = value; } }
        [XmlIgnore] public string ViewType { get { return __ViewType ?? ""; } set { __ViewType = value; } }
        [XmlIgnore] public string UserGuid { get { return __UserGuid; } set { __UserGuid = value; } }
        [XmlIgnore] public string ReferenceKey { get { return __ReferenceKey; } set { __ReferenceKey = value; } }
        [XmlIgnore] public SelectClause SelectClause { get { return __SelectClause ?? (__SelectClause = new SelectClause()); } set { __SelectClause = value; } }
        [XmlIgnore] public WhereClause WhereClause { get { return __WhereClause ?? (__WhereClause = new WhereClause()); } set { __WhereClause = value; } }
        [XmlIgnore] public GroupByClause GroupByClause { get { return __GroupByClause ?? (__GroupByClause = new GroupByClause()); } set { __GroupByClause = value; } }
        [XmlIgnore] public OrderByClause OrderByClause { get { return __OrderByClause ?? (__OrderByClause = new OrderByClause()); } set { __OrderByClause = value; } }
        [XmlIgnore] public ParameterClause ParameterClause { get { return __ParameterClause ?? (__ParameterClause = new ParameterClause()); } set { __ParameterClause = value; } }
    }

    [Serializable] public class DBProfile { [XmlAttribute] public string ConnectionString; [XmlAttribute] public string ProviderName; }
    [Serializable] public class ResultSerializer { [XmlAttribute] public string Type; [XmlAttribute] public string FilePath; [XmlAttribute] public string ClassName; [XmlAttribute] public string LibPath; }
    [Serializable] public class XlsExportInfo { [XmlAttribute] public string Range; [XmlAttribute] public string TemplatePath; }

    [Serializable]
    [XmlRoot("QueryJob")]
    public class QueryJob
    {
        [XmlAttribute("JobID")] public string __JobID;
        public DBProfile DBProfile = new DBProfile();
        public ResultSerializer ResultSerializer = new ResultSerializer();
        public XlsExportInfo XlsExportInfo = new XlsExportInfo();
        [XmlElement("QueryDoc")] public QueryDocCollection QueryDocSet = new QueryDocCollection();
        [XmlIgnore] public string JobID { get { return __JobID; } set { __JobID = value; } }
    }
}
