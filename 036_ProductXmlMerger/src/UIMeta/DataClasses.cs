/*
 * Maps an InformationMetaDatas XML document onto a tree of classes and reads or rewrites it whole
 * through UIMetaXmlUtil. Each InformationMetaData entry holds sections for view associations,
 * query views, value sets, operator and functor associations, operators, functors, validators and
 * a UI tree of nested categories that contain views. Every attribute is kept as raw text and is
 * written back only if not null; an element or attribute with no matching property is skipped when
 * read, so it is gone once the tree is saved again. Links between sections, such as a Field's
 * ValueSetID, are plain strings that nothing here resolves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ProductXmlMerger.UIMeta
{
    /// <summary>
    /// XmlRoot here only names the element when a Key is serialized on its own; inside a document
    /// the name comes from the XmlElement on the owning property, Keys.Key, so a rename must be
    /// made there.
    /// </summary>
    [XmlRoot(ElementName = "Key")]
    public class Key
    {
        [XmlAttribute(AttributeName = "SrcType")]
        public string SrcType { get; set; }
        [XmlAttribute(AttributeName = "SrcKey")]
        public string SrcKey { get; set; }
        [XmlAttribute(AttributeName = "DestKey")]
        public string DestKey { get; set; }
    }

    [XmlRoot(ElementName = "Keys")]
    public class Keys
    {
        /// <summary>
        /// Each Key child becomes one list entry, in the order read; there is no wrapper element,
        /// so Keys itself is the container.
        /// </summary>
        [XmlElement(ElementName = "Key")]
        public List<Key> Key { get; set; }
    }

    [XmlRoot(ElementName = "AdditionalCriteria")]
    public class AdditionalCriteria
    {
        /// <summary>
        /// XML names are case-sensitive, so this maps only the lowercase value attribute; an
        /// attribute spelled Value would not be read.
        /// </summary>
        [XmlAttribute(AttributeName = "value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// DefaultCase and Case have the same members but no shared base, so a change to one has to be
    /// copied to the other by hand if both are to match.
    /// </summary>
    [XmlRoot(ElementName = "DefaultCase")]
    public class DefaultCase
    {
        [XmlElement(ElementName = "Keys")]
        public Keys Keys { get; set; }
        [XmlElement(ElementName = "AdditionalCriteria")]
        public AdditionalCriteria AdditionalCriteria { get; set; }
        [XmlAttribute(AttributeName = "value")]
        public string Value { get; set; }
        [XmlAttribute(AttributeName = "DestViewID")]
        public string DestViewID { get; set; }
    }

    [XmlRoot(ElementName = "Switch")]
    public class Switch
    {
        /// <summary>
        /// DefaultCase and DictionaryCase hold one element each: when reading, the first of each is
        /// kept and any later element with that name is skipped, while every Case child goes into
        /// the list. With no Order set, these children may come in any order on read.
        /// </summary>
        [XmlElement(ElementName = "DefaultCase")]
        public DefaultCase DefaultCase { get; set; }
        [XmlAttribute(AttributeName = "SrcFieldID")]
        public string SrcFieldID { get; set; }
        [XmlElement(ElementName = "DictionaryCase")]
        public DictionaryCase DictionaryCase { get; set; }
        [XmlElement(ElementName = "Case")]
        public List<Case> Case { get; set; }
    }

    [XmlRoot(ElementName = "DictionaryCase")]
    public class DictionaryCase
    {
        [XmlElement(ElementName = "Param")]
        public Param Param { get; set; }
        [XmlAttribute(AttributeName = "Url")]
        public string Url { get; set; }
    }

    [XmlRoot(ElementName = "ViewAssociation")]
    public class ViewAssociation
    {
        [XmlElement(ElementName = "Switch")]
        public List<Switch> Switch { get; set; }
        [XmlAttribute(AttributeName = "SrcViewID")]
        public string SrcViewID { get; set; }
    }

    [XmlRoot(ElementName = "Case")]
    public class Case
    {
        [XmlElement(ElementName = "Keys")]
        public Keys Keys { get; set; }
        [XmlElement(ElementName = "AdditionalCriteria")]
        public AdditionalCriteria AdditionalCriteria { get; set; }
        [XmlAttribute(AttributeName = "value")]
        public string Value { get; set; }
        [XmlAttribute(AttributeName = "DestViewID")]
        public string DestViewID { get; set; }
    }

    [XmlRoot(ElementName = "ViewAssociations")]
    public class ViewAssociations
    {
        [XmlElement(ElementName = "ViewAssociation")]
        public List<ViewAssociation> ViewAssociation { get; set; }
    }

    [XmlRoot(ElementName = "Field")]
    public class Field
    {
        /// <summary>
        /// Field keeps its links as text: OperatorAssID, ValueSetID, FunctorAssID and DefaultOpID
        /// are not checked against the matching sections of InformationMetaData.
        /// </summary>
        [XmlAttribute(AttributeName = "FieldID")]
        public string FieldID { get; set; }
        [XmlAttribute(AttributeName = "FieldType")]
        public string FieldType { get; set; }
        [XmlAttribute(AttributeName = "OperatorAssID")]
        public string OperatorAssID { get; set; }
        [XmlAttribute(AttributeName = "ValueSetID")]
        public string ValueSetID { get; set; }
        [XmlAttribute(AttributeName = "FunctorAssID")]
        public string FunctorAssID { get; set; }
        [XmlAttribute(AttributeName = "SelectType")]
        public string SelectType { get; set; }
        [XmlAttribute(AttributeName = "FilterType")]
        public string FilterType { get; set; }
        [XmlAttribute(AttributeName = "Default")]
        public string Default { get; set; }
        [XmlAttribute(AttributeName = "DefaultOpID")]
        public string DefaultOpID { get; set; }
        /// <summary>
        /// Only one RegExValidator and one RangeValidator are kept per field, the first of each
        /// when reading; Parameter, by contrast, is a list and keeps every child.
        /// </summary>
        [XmlElement(ElementName = "RegExValidator")]
        public RegExValidator RegExValidator { get; set; }
        [XmlElement(ElementName = "RangeValidator")]
        public RangeValidator RangeValidator { get; set; }
        [XmlElement(ElementName = "Parameter")]
        public List<Parameter> Parameter { get; set; }
    }

    [XmlRoot(ElementName = "RegExValidator")]
    public class RegExValidator
    {
        [XmlAttribute(AttributeName = "ID")]
        public string ID { get; set; }
        [XmlAttribute(AttributeName = "RegEx")]
        public string RegEx { get; set; }
        [XmlAttribute(AttributeName = "ErrorMsg")]
        public string ErrorMsg { get; set; }
    }

    [XmlRoot(ElementName = "FieldSet")]
    public class FieldSet
    {
        [XmlElement(ElementName = "Field")]
        public List<Field> Field { get; set; }
    }

    [XmlRoot(ElementName = "HiddenFieldSet")]
    public class HiddenFieldSet
    {
        [XmlElement(ElementName = "HiddenField")]
        public List<HiddenField> HiddenField { get; set; }
    }

    /// <summary>
    /// Visible, Default and TimeRange stay strings, so a value such as true is never parsed to bool
    /// and any spelling is written back unchanged.
    /// </summary>
    [XmlRoot(ElementName = "View")]
    public class View
    {
        /// <summary>
        /// FieldSet and HiddenFieldSet are single elements; if one is absent it stays null and
        /// nothing is written for it on save.
        /// </summary>
        [XmlElement(ElementName = "FieldSet")]
        public FieldSet FieldSet { get; set; }
        [XmlElement(ElementName = "HiddenFieldSet")]
        public HiddenFieldSet HiddenFieldSet { get; set; }
        [XmlAttribute(AttributeName = "ViewID")]
        public string ViewID { get; set; }
        [XmlAttribute(AttributeName = "ViewType")]
        public string ViewType { get; set; }
        [XmlAttribute(AttributeName = "Visible")]
        public string Visible { get; set; }
        [XmlAttribute(AttributeName = "ProductCategory")]
        public string ProductCategory { get; set; }
        [XmlAttribute(AttributeName = "ProductScope")]
        public string ProductScope { get; set; }
        [XmlAttribute(AttributeName = "TimeRange")]
        public string TimeRange { get; set; }
        [XmlAttribute(AttributeName = "Default")]
        public string Default { get; set; }
        [XmlAttribute(AttributeName = "TimeRangeField")]
        public string TimeRangeField { get; set; }
    }

    /// <summary>
    /// Min and Max are text; nothing converts them by Type or checks that Min is not above Max, so
    /// a pair such as 10 and 5 round-trips as is.
    /// </summary>
    [XmlRoot(ElementName = "RangeValidator")]
    public class RangeValidator
    {
        [XmlAttribute(AttributeName = "ID")]
        public string ID { get; set; }
        [XmlAttribute(AttributeName = "Type")]
        public string Type { get; set; }
        [XmlAttribute(AttributeName = "Min")]
        public string Min { get; set; }
        [XmlAttribute(AttributeName = "Max")]
        public string Max { get; set; }
        [XmlAttribute(AttributeName = "ErrorMsg")]
        public string ErrorMsg { get; set; }
    }

    [XmlRoot(ElementName = "Parameter")]
    public class Parameter
    {
        /// <summary>
        /// The attribute is the lowercase name, matched exactly, while the property uses C# casing.
        /// </summary>
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
    }

    [XmlRoot(ElementName = "QueryViews")]
    public class QueryViews
    {
        [XmlElement(ElementName = "View")]
        public List<View> View { get; set; }
    }

    [XmlRoot(ElementName = "ValueSet")]
    public class ValueSet
    {
        /// <summary>
        /// ValueSet and each of its ValueItem children both carry IdMappingCategory and
        /// StrTableCategory; the two levels are stored separately and neither fills in the other
        /// here.
        /// </summary>
        [XmlAttribute(AttributeName = "ValueSetID")]
        public string ValueSetID { get; set; }
        [XmlAttribute(AttributeName = "GenType")]
        public string GenType { get; set; }
        [XmlAttribute(AttributeName = "IdMappingCategory")]
        public string IdMappingCategory { get; set; }
        [XmlAttribute(AttributeName = "StrTableCategory")]
        public string StrTableCategory { get; set; }
        [XmlAttribute(AttributeName = "RunAs")]
        public string RunAs { get; set; }
        [XmlAttribute(AttributeName = "GenCode")]
        public string GenCode { get; set; }
        /// <summary>
        /// Every ValueItem child becomes one entry, kept in document order.
        /// </summary>
        [XmlElement(ElementName = "ValueItem")]
        public List<ValueItem> ValueItem { get; set; }
    }

    [XmlRoot(ElementName = "ValueItem")]
    public class ValueItem
    {
        /// <summary>
        /// id and value are lowercase in the XML, as are id on OperatorItem and FunctorItem and
        /// both of them on Operator.
        /// </summary>
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }
        [XmlAttribute(AttributeName = "value")]
        public string Value { get; set; }
        [XmlAttribute(AttributeName = "IdMappingCategory")]
        public string IdMappingCategory { get; set; }
        [XmlAttribute(AttributeName = "StrTableCategory")]
        public string StrTableCategory { get; set; }
    }

    [XmlRoot(ElementName = "ValueSets")]
    public class ValueSets
    {
        [XmlElement(ElementName = "ValueSet")]
        public List<ValueSet> ValueSet { get; set; }
    }

    [XmlRoot(ElementName = "CriteriaControlAssociations")]
    public class CriteriaControlAssociations
    {
        /// <summary>
        /// Only one CriteriaControl is held: on read the first such child is kept and the rest are
        /// skipped, so they are lost when the tree is saved.
        /// </summary>
        [XmlElement(ElementName = "CriteriaControl")]
        public CriteriaControl CriteriaControl { get; set; }
    }

    [XmlRoot(ElementName = "OperatorItem")]
    public class OperatorItem
    {
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }
    }

    [XmlRoot(ElementName = "OperatorAssociations")]
    public class OperatorAssociations
    {
        [XmlElement(ElementName = "OperatorAssociation")]
        public List<OperatorAssociation> OperatorAssociation { get; set; }
    }

    [XmlRoot(ElementName = "Operator")]
    public class Operator
    {
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }
        [XmlAttribute(AttributeName = "value")]
        public string Value { get; set; }
        [XmlAttribute(AttributeName = "CastValue")]
        public string CastValue { get; set; }
        /// <summary>
        /// ParameterNum is stored as text; no operand count is derived from it here.
        /// </summary>
        [XmlAttribute(AttributeName = "ParameterNum")]
        public string ParameterNum { get; set; }
        [XmlAttribute(AttributeName = "OperandType")]
        public string OperandType { get; set; }
        [XmlAttribute(AttributeName = "SelectMode")]
        public string SelectMode { get; set; }
        [XmlAttribute(AttributeName = "AutoQuote")]
        public string AutoQuote { get; set; }
        [XmlAttribute(AttributeName = "LabelID")]
        public string LabelID { get; set; }
    }

    [XmlRoot(ElementName = "Operators")]
    public class Operators
    {
        [XmlElement(ElementName = "Operator")]
        public List<Operator> Operator { get; set; }
    }

    [XmlRoot(ElementName = "FunctorItem")]
    public class FunctorItem
    {
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }
    }

    [XmlRoot(ElementName = "FunctorAssociations")]
    public class FunctorAssociations
    {
        [XmlElement(ElementName = "FunctorAssociation")]
        public List<FunctorAssociation> FunctorAssociation { get; set; }
    }

    [XmlRoot(ElementName = "FieldFunctors")]
    public class FieldFunctors
    {
        [XmlElement(ElementName = "Functor")]
        public List<Functor> Functor { get; set; }
    }
    
    [XmlRoot(ElementName = "RangeValidators")]
    public class RangeValidators
    {
        /// <summary>
        /// RangeValidator elements under RangeValidators fill this list; the same RangeValidator
        /// class also serves for the single validator inside a Field.
        /// </summary>
        [XmlElement(ElementName = "RangeValidator")]
        public List<RangeValidator> RangeValidator { get; set; }
    }

    [XmlRoot(ElementName = "RegExValidators")]
    public class RegExValidators
    {
        /// <summary>
        /// A list, like RangeValidator, so every RegExValidator element is kept.
        /// </summary>
        [XmlElement(ElementName = "RegExValidator")]
        public List<RegExValidator> RegExValidator { get; set; }
    }

    [XmlRoot(ElementName = "Validators")]
    public class Validators
    {
        /// <summary>
        /// Each of the two groups is a single element read once; a second RangeValidators or
        /// RegExValidators block would be skipped.
        /// </summary>
        [XmlElement(ElementName = "RangeValidators")]
        public RangeValidators RangeValidators { get; set; }
        [XmlElement(ElementName = "RegExValidators")]
        public RegExValidators RegExValidators { get; set; }
    }

    /// <summary>
    /// Categories nest to any depth: the lowercase category property also maps elements named
    /// Category, so a child Category becomes another Category object holding its own views and
    /// subcategories.
    /// </summary>
    [XmlRoot(ElementName = "Category")]
    public class Category
    {
        /// <summary>
        /// Only the views directly under this category; views of subcategories sit in those
        /// subcategories' own lists.
        /// </summary>
        [XmlElement(ElementName = "View")]
        public List<View> View { get; set; }
        [XmlAttribute(AttributeName = "CategoryID")]
        public string CategoryID { get; set; }
        [XmlElement(ElementName = "Category")]
        public List<Category> category { get; set; }
    }

    [XmlRoot(ElementName = "UI")]
    public class UI
    {
        /// <summary>
        /// UI holds only the top level of the category tree.
        /// </summary>
        [XmlElement(ElementName = "Category")]
        public List<Category> Category { get; set; }
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
    }

    [XmlRoot(ElementName = "UIs")]
    public class UIs
    {
        [XmlElement(ElementName = "UI")]
        public List<UI> UI { get; set; }
    }

    /// <summary>
    /// Each section is one element, and the first of each name is kept on read. ProductID and
    /// version are attributes, with version in lowercase.
    /// </summary>
    [XmlRoot(ElementName = "InformationMetaData")]
    public class InformationMetaData
    {
        [XmlElement(ElementName = "ViewAssociations")]
        public ViewAssociations ViewAssociations { get; set; }
        [XmlElement(ElementName = "QueryViews")]
        public QueryViews QueryViews { get; set; }
        [XmlElement(ElementName = "ValueSets")]
        public ValueSets ValueSets { get; set; }
        [XmlElement(ElementName = "CriteriaControlAssociations")]
        public CriteriaControlAssociations CriteriaControlAssociations { get; set; }
        [XmlElement(ElementName = "OperatorAssociations")]
        public OperatorAssociations OperatorAssociations { get; set; }
        [XmlElement(ElementName = "Operators")]
        public Operators Operators { get; set; }
        [XmlElement(ElementName = "FunctorAssociations")]
        public FunctorAssociations FunctorAssociations { get; set; }
        [XmlElement(ElementName = "FieldFunctors")]
        public FieldFunctors FieldFunctors { get; set; }
        [XmlElement(ElementName = "Validators")]
        public Validators Validators { get; set; }
        [XmlElement(ElementName = "UIs")]
        public UIs UIs { get; set; }
        [XmlAttribute(AttributeName = "ProductID")]
        public string ProductID { get; set; }
        [XmlAttribute(AttributeName = "version")]
        public string Version { get; set; }
    }

    [XmlRoot(ElementName = "InformationMetaDatas")]
    public class InformationMetaDatas
    {
        /// <summary>
        /// InformationMetaDatas is the document root that UIMetaXmlUtil reads and writes; each
        /// InformationMetaData child becomes one list entry.
        /// </summary>
        [XmlElement(ElementName = "InformationMetaData")]
        public List<InformationMetaData> InformationMetaData { get; set; }
    }

    class UIMetaXmlUtil
    {
        //读取指定的XML文件，并返回InformationMetaDatas类的实例
        static public InformationMetaDatas ReadFromFile(string strAuditingXmlFile)
        {
            // The file is read into a string first, so File.ReadAllText decides the encoding and
            // the XML declaration's encoding plays no part; a missing file throws before parsing
            // starts.
            System.IO.StringReader readxml =
                new System.IO.StringReader(System.IO.File.ReadAllText(strAuditingXmlFile));
            XmlSerializer serializer = new XmlSerializer(typeof(InformationMetaDatas));
            // Malformed XML, or a root element other than InformationMetaDatas, makes Deserialize
            // throw InvalidOperationException.
            return (InformationMetaDatas)serializer.Deserialize(readxml);
        }

        //将类实例序列化，存储为指定的XML文件
        static public void WriteToFile(string strAuditingXmlFile, InformationMetaDatas nMigReport)
        {
            //创建XmlSerializer对象；
            XmlSerializer serializer = new XmlSerializer(typeof(InformationMetaDatas));
            //创建XmlSerializerNamespaces 并添加一个空的命名空间:
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] { System.Xml.XmlQualifiedName.Empty });
            System.Text.Encoding utf8WithoutBom = System.Text.Encoding.GetEncoding("utf-8");
            // With append set to false an existing file is replaced, not extended, and the file is
            // created if it does not exist.
            using (StreamWriter stream = new StreamWriter(strAuditingXmlFile, false, utf8WithoutBom))
            {
                // The namespace set holding only the empty entry stops the serializer from adding
                // xmlns:xsi and xmlns:xsd declarations to the root; null properties are left out
                // of the output.
                serializer.Serialize(stream, nMigReport, ns);
            }
        }
    }

}
