using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ComponentModel;

// xsd output without a namespace: kept in its own namespace so that its Document, NewDataSet, ...
// do not hide same-named types of other namespaces in every file of the library and its users.
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.DataMaid {

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class StringTablesLanguageCategoryStringTable {
		private StringTablesLanguageCategoryStringTableString[] stringField;

		private StringTablesLanguageCategoryStringTableStirng[] stirngField;

		private string nameField;

		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("String", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public StringTablesLanguageCategoryStringTableString[] String {
			get {
				return this.stringField;
			}
			set {
				this.stringField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("Stirng", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public StringTablesLanguageCategoryStringTableStirng[] Stirng {
			get {
				return this.stirngField;
			}
			set {
				this.stirngField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string Name {
			get {
				return this.nameField;
			}
			set {
				this.nameField = value;
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class StringTablesLanguageCategoryStringTableString {
		private string idField;

		private string displayNameField;

		private string commentField;

		private string aliasNameField;
		 
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string ID {
			get {
				return this.idField;
			}
			set {
				this.idField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string DisplayName {
			get {
				return this.displayNameField;
			}
			set {
				this.displayNameField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string Comment {
			get {
				return this.commentField;
			}
			set {
				this.commentField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string AliasName {
			get {
				return this.aliasNameField;
			}
			set {
				this.aliasNameField = value;
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class StringTablesLanguageCategoryStringTableStirng {
		private string idField;

		private string displayNameField;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string ID {
			get {
				return this.idField;
			}
			set {
				this.idField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string DisplayName {
			get {
				return this.displayNameField;
			}
			set {
				this.displayNameField = value;
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class Document {
		private DocumentMSG[] mSGField;

		private string dstIDField;

		private string srcIDField;

		private string dstTypeField;

		private string srcTypeField;

		private string versionField;

		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("MSG", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public DocumentMSG[] MSG {
			get {
				return this.mSGField;
			}
			set {
				this.mSGField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string DstID {
			get {
				return this.dstIDField;
			}
			set {
				this.dstIDField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string SrcID {
			get {
				return this.srcIDField;
			}
			set {
				this.srcIDField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string DstType {
			get {
				return this.dstTypeField;
			}
			set {
				this.dstTypeField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string SrcType {
			get {
				return this.srcTypeField;
			}
			set {
				this.srcTypeField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string Version {
			get {
				return this.versionField;
			}
			set {
				this.versionField = value;
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DocumentMSG {
		private DocumentMSGP[] pField;

		private string typeField;

		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("P", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public DocumentMSGP[] P {
			get {
				return this.pField;
			}
			set {
				this.pField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string Type {
			get {
				return this.typeField;
			}
			set {
				this.typeField = value;
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DocumentMSGP {
		private string nameField;

		private string valueField;

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string Name {
			get {
				return this.nameField;
			}
			set {
				this.nameField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string Value {
			get {
				return this.valueField;
			}
			set {
				this.valueField = value;
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class NewDataSet {
		private Document[] itemsField;

		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("Document")]
		public Document[] Items {
			get {
				return this.itemsField;
			}
			set {
				this.itemsField = value;
			}
		}
	}
}
