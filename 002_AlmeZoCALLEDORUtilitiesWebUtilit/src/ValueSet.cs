/*
 * Holds value set definitions: a ValueSet is a list of ValueInfo entries with an id, a generation
 * type and code, and a resource category. XmlResourceCategory names the string-table and
 * id-mapping categories that UITranslator uses to turn a value into display text. Each ValueInfo
 * can carry its own category as well.
 */
using System;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    public class XmlResourceCategory
    {
        /// <summary>
        /// Either name may be null or empty; UITranslator then skips the matching lookup.
        /// </summary>
        public String m_strTableCategory;
        public String m_idMappingCategory;
    }

    /// <summary>
    /// Responsible for loading and parsing valueSet definitions.
    /// </summary>
    public class ValueSet : List<ValueInfo>
    {
        private String valueSetID = null; //this member used for error msg only!
        private ValueSetGeneratedType genType;
        /// <summary>
        /// Starts as an empty string, not null.
        /// </summary>
        private String genCode = String.Empty;

        XmlResourceCategory m_ResourceCategory;

        public String ValueSetID
        {
            get { return valueSetID; }
            set { valueSetID = value; }
        }
        public String GenCode
        {
            get { return genCode; }
            set { genCode = value; }
        }
        public ValueSetGeneratedType GenType
        {
            get { return genType; }
            set { genType = value; }
        }

        public XmlResourceCategory ResourceCategory
        {
            get { return m_ResourceCategory; }
            set { m_ResourceCategory = value; }
        }
    }

    public class ValueInfo
    {
        private String id;
        private String value;

        XmlResourceCategory m_ResourceCategory;

        public String ValueID
        {
            get { return id; }
            set { id = value; }
        }
        public String Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public XmlResourceCategory ResourceCategory
        {
            get { return m_ResourceCategory; }
            set { m_ResourceCategory = value; }
        }

    }
}
