using System;
using System.Xml.XPath;
using System.Xml;
using System.Diagnostics;
using log4net;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
	/// <summary>
	/// class to load a given XML file
	/// </summary>
	public sealed class XSDLoader
	{
		const string XPATH_SELECT_ELEMENT_BY_NAME = "//xs:?tag[@name='?value']";
		const string sqlNameSpaceURI = "urn:schemas-microsoft-com:mapping-schema";
		const string xsNameSpaceURI = "http://www.w3.org/2001/XMLSchema";
		const string sqlPrefix = "sql";
		const string xsPrefix = "xs";

		private static string sDefaultXsdFilePath = "AdHocQueryXSD.xsd";
		private static object oLockMe = new object();

		private static XSDLoader xsdLoader = null;

		XPathDocument xPathDoc;
		XPathNavigator xNavigator;
		XmlNamespaceManager xNSManager;

		private static readonly ILog m_logger = LogManager.GetLogger(typeof(XSDLoader));

		#region Loading method
		
		/// <summary>
		/// load xml file with default xml file path and return a XML helper
		/// function.
		/// </summary>
		public static XSDLoader LoadXml()
		{
			return LoadXml(sDefaultXsdFilePath);
		}

		public static XSDLoader LoadXml(string filePath)
		{
			// Double-checked lock, so only one instance is built. Only the first caller's path is
			// used, and later paths are ignored.
			if (xsdLoader == null)
			{
				lock (oLockMe)
				{
					if (xsdLoader == null)
					{
						xsdLoader = new XSDLoader(filePath);
					}
				}
			}
			return xsdLoader;
		}
		#endregion

		/// <summary>
		/// loding the XML file and parse its structure
		/// </summary>
		/// <param name="filePath"></param>
		public XSDLoader(string filePath)
		{
			Trace.WriteLine("XSDLoader Constructor");
			// Only an empty string falls back to the default path. A null path is passed on as
			// given.
			if (filePath == string.Empty)
			{
				filePath = sDefaultXsdFilePath;
			}
			xPathDoc = new XPathDocument(filePath);
			xNavigator = xPathDoc.CreateNavigator();
			xNSManager = new XmlNamespaceManager(xNavigator.NameTable);
			xNSManager.AddNamespace(xsPrefix, xsNameSpaceURI);
			xNSManager.AddNamespace(sqlPrefix, sqlNameSpaceURI);
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~XSDLoader()
		{
		}

		#region Common Method

		/// <summary>
		/// get the physical name of given view name
		/// </summary>
		/// <param name="view">Given view name</param>
		/// <returns>physical name</returns>
		public string GetViewPhysicalName(string view)
		{
			return (getAttributeFromView(view, "relation", xNSManager.LookupNamespace(sqlPrefix)));
		}

		private string getAttributeFromView(string view, string attribute, string ns)
		{
			string sAttributeValue = "";
			string sViewXPath = XPATH_SELECT_ELEMENT_BY_NAME.Replace("?tag", "element");
			sViewXPath = sViewXPath.Replace("'?value'", toXPathLiteral(view));

			try
			{
				XPathNavigator node = xNavigator.SelectSingleNode(sViewXPath, xNSManager);
				// Name is the qualified name as written in the file, so the schema must use the xs
				// prefix for this to match.
				if (node != null && node.Name == "xs:element")
				{
					sAttributeValue = node.GetAttribute(attribute, ns);
				}
			}
			catch (ArgumentException argException)
			{
				Console.WriteLine(argException.Message);
			}
			catch (XPathException xPathException)
			{
				Console.WriteLine(xPathException.Message);
			}
			return sAttributeValue;
		}

		/// <summary>
		/// Get the preProcessor of SQL, such as using stored procedure or referring to
		/// another view
		/// </summary>
		/// <param name="strView"></param>
		/// <returns></returns>
		public string GetPreSQLProcessor(string strView)
		{
			return (getPreSqlProcessorFromView(strView));
		}

		private string getPreSqlProcessorFromView(string view)
		{
			// view must not be null here, since ToString is called on it before the literal is
			// built.
			m_logger.DebugFormat("Enter getPreSqlProcessorFromView: view={0}", view.ToString());

			string strPreSqlProcessor = "";

			string strViewXPath = XPATH_SELECT_ELEMENT_BY_NAME.Replace("?tag", "element");
			strViewXPath = strViewXPath.Replace("'?value'", toXPathLiteral(view));
			// The preSqlProcessor element may sit at any depth under the view's complexType and
			// sequence. Its default attribute holds the processor.
			strViewXPath += "//xs:complexType//xs:sequence//xs:element[@name='preSqlProcessor']";

			m_logger.DebugFormat("getPreSqlProcessorFromView: XPathStr={0}", strViewXPath);

			try
			{
				XPathNavigator node = xNavigator.SelectSingleNode(strViewXPath, xNSManager);
				if (node != null)
				{
					// GetAttribute returns an empty string when the attribute is absent.
					strPreSqlProcessor = node.GetAttribute("default", string.Empty);
				}

				m_logger.DebugFormat("getPreSqlProcessorFromView: strPreSqlProcessor={0}", strPreSqlProcessor);
			}
			catch (ArgumentException argException)
			{
				Console.WriteLine(argException.Message);
			}
			catch (XPathException xPathException)
			{
				Console.WriteLine(xPathException.Message);
			}
			return strPreSqlProcessor;
		}

		/// <summary>
		/// return the physical name of the field within the given view
		/// </summary>
		/// <param name="view"></param>
		/// <param name="field"></param>
		/// <returns></returns>
		public bool TryGetFieldPhysicalName(string view, string field, out string fieldValue)
		{
			return tryGetAttributeFromField(view, field, "field", xNSManager.LookupNamespace(sqlPrefix), out fieldValue);
		}

		/// <summary>
		/// return the physical name of the field within the given view
		/// </summary>
		/// <param name="view"></param>
		/// <param name="field"></param>
		/// <returns></returns>
		public string GetFieldPhysicalName(string view, string field)
		{
			return (getAttributeFromField(view, field, "field", xNSManager.LookupNamespace(sqlPrefix)));
		}

		/// <summary>
		/// get the data type of given field within the given view
		/// </summary>
		/// <param name="view"></param>
		/// <param name="field"></param>
		/// <returns></returns>
		public string GetFieldType(string view, string field)
		{
			// With no default namespace added this is the empty string, so type is read as an
			// unprefixed attribute.
			return (getAttributeFromField(view, field, "type", xNSManager.DefaultNamespace));
		}

		/// <summary>
		/// Get the attribute value from attribute node of given XML file
		/// according to the attribute name and namespace
		/// </summary>
		/// <param name="attribute"></param>
		/// <param name="ns"></param>
		/// <returns>return the field name if it is not found</returns>
		private string getAttributeFromField(string view, string field, string attribute, string ns)
		{
			string sAttributeValue = "";

			string strFieldXPath = "";
			string viewXPath = XPATH_SELECT_ELEMENT_BY_NAME.Replace("?tag", "element").Replace("'?value'", toXPathLiteral(view));
			string fieldXPath = XPATH_SELECT_ELEMENT_BY_NAME.Replace("?tag", "attribute");
			fieldXPath = fieldXPath.Replace("'?value'", toXPathLiteral(field));
			
			// This yields //xs:element[@name='V']//xs:attribute[@name='F'], which finds the field
			// at any depth under the view.
			strFieldXPath = viewXPath + fieldXPath;

			try
			{
				XPathNavigator node = xNavigator.SelectSingleNode(strFieldXPath, xNSManager);
				if (node != null && node.Name == "xs:attribute")
				{
					sAttributeValue = node.GetAttribute(attribute, ns);					
				}
			}
			catch (ArgumentException argException)
			{
				Console.WriteLine(argException.Message);
			}
			catch (XPathException xPathException)
			{
				Console.WriteLine(xPathException.Message);
			}
			// A missing field, a missing attribute and an empty attribute all return the field
			// name itself. Use tryGetAttributeFromField to tell these apart.
			if (sAttributeValue == "")
				return field;
			else
				return sAttributeValue;

		}

		private bool tryGetAttributeFromField(string view, string field, string attribute, string ns, out string fieldValue)
		{
			fieldValue = "";
			bool isFound = false;

			string strFieldXPath = "";
			string viewXPath = XPATH_SELECT_ELEMENT_BY_NAME.Replace("?tag", "element").Replace("'?value'", toXPathLiteral(view));
			string fieldXPath = XPATH_SELECT_ELEMENT_BY_NAME.Replace("?tag", "attribute");
			fieldXPath = fieldXPath.Replace("'?value'", toXPathLiteral(field));

			strFieldXPath = viewXPath + fieldXPath;

			try
			{
				XPathNavigator node = xNavigator.SelectSingleNode(strFieldXPath, xNSManager);
				if (node != null && node.Name == "xs:attribute")
				{
					fieldValue = node.GetAttribute(attribute, ns);
					isFound = true;
				}
			}
			catch (ArgumentException argException)
			{
				Console.WriteLine(argException.Message);
			}
			catch (XPathException xPathException)
			{
				Console.WriteLine(xPathException.Message);
			}
			// On a miss the out value is the field name and the result is false. A found field
			// with an empty attribute returns true with an empty string.
			fieldValue = isFound == false ? field : fieldValue;
			return isFound;
		}

		/// <summary>
		/// build an XPath string literal that stands for the given value
		/// </summary>
		private static string toXPathLiteral(string value)
		{
			// A null value becomes the empty literal ''.
			value = value ?? string.Empty;
			if (value.IndexOf('\'') < 0)
				return "'" + value + "'";
			if (value.IndexOf('"') < 0)
				return "\"" + value + "\"";
			// XPath 1.0 has no escape for quotes, so a value with both kinds is split around each
			// apostrophe. For example, a'b"c gives concat('a',"'",'b"c').
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}
		#endregion
	}
}
