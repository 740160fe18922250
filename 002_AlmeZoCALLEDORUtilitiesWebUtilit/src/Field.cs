/*
 * Describes one ad hoc query field: its id, type, default value, value set, operator and functor
 * associations, select and filter modes, plus regex and range validation settings. The validation
 * settings live in RegExValidator and RangeValidator objects that each Field creates in its
 * constructors, and the Field properties forward to them. Field equality is by FieldID alone, and
 * FieldSet relies on that to find a field by id. HiddenFieldSet and FieldSet are typed lists, and
 * View is empty.
 */
using System;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    /// <summary>
    /// Responsible for loading and parsing Field definitions.
    /// </summary>
    public class Field : IEquatable<Field>
    {
        private String m_fieldID;
        private String m_operatorAssID, m_functorAssID;
        private String m_defaultOperatorID;
        private FieldType m_fieldType;
        private String m_defaultString;
        private String m_valueSetID;
        private FieldSelectType m_selectType;
        private FieldFilterType m_filterType;

        /// <summary>
        /// Internal so other code in the assembly can reach the validator objects directly; both
        /// constructors create them, so the forwarding properties below work at once.
        /// </summary>
        internal RegExValidator m_regExValidator;
        internal RangeValidator m_rangeValidator;

        public Field()
        {
            m_regExValidator = new RegExValidator();
            m_rangeValidator = new RangeValidator();
        }

        /// <summary>
        /// Same as the parameterless constructor but also sets the id, which is all Equals looks
        /// at; FieldSet.IndexOf builds its probe Field this way.
        /// </summary>
        public Field(String fieldId)
        {
            m_fieldID = fieldId;
            m_regExValidator = new RegExValidator();
            m_rangeValidator = new RangeValidator();
        }

        public String FieldID
        {
            get { return m_fieldID; }
            set { m_fieldID = value; }
        }

        public String OperatorAssID
        {
            get { return m_operatorAssID; }
            set { m_operatorAssID = value; }
        }

        public String FunctorAssID
        {
            get { return m_functorAssID; }
            set { m_functorAssID = value; }
        }

        public FieldType FieldType
        {
            get { return m_fieldType; }
            set { m_fieldType = value; }
        }

        public String Default
        {
            get { return m_defaultString; }
            set { m_defaultString = value; }
        }

        public String ValueSetID
        {
            get { return m_valueSetID; }
            set { m_valueSetID = value; }
        }

        public FieldSelectType SelectType
        {
            get { return m_selectType; }
            set { m_selectType = value; }
        }

        public FieldFilterType FilterType
        {
            get { return m_filterType; }
            set { m_filterType = value; }
        }

        public String DefaultOpID
        {
            get { return m_defaultOperatorID; }
            set { m_defaultOperatorID = value; }
        }

        /// <summary>
        /// Reads and writes go straight through to m_regExValidator, so the Field and that object
        /// always show the same value.
        /// </summary>
        public String RegExErrorMsg
        {
            get { return m_regExValidator.ErrorMsg; }
            set { m_regExValidator.ErrorMsg = value; }
        }

        public String RegExString
        {
            get { return m_regExValidator.RegEx; }
            set { m_regExValidator.RegEx = value; }
        }

        /// <summary>
        /// The four range properties forward to m_rangeValidator; every value stays a string here,
        /// with no parsing and no min/max comparison.
        /// </summary>
        public String RangeValidatorType
        {
            get { return m_rangeValidator.Type; }
            set { m_rangeValidator.Type = value; }
        }

        public String RangeValidatorMinValue
        {
            get { return m_rangeValidator.Min; }
            set { m_rangeValidator.Min = value; }
        }

        public String RangeValidatorMaxValue
        {
            get { return m_rangeValidator.Max; }
            set { m_rangeValidator.Max = value; }
        }

        public String RangeErrorMsg
        {
            get { return m_rangeValidator.ErrorMsg; }
            set { m_rangeValidator.ErrorMsg = value; }
        }

        /// <summary>
        /// Compares only FieldID with ordinal string equality and ignores every other setting, so
        /// two fields with the same id but different types count as equal.
        /// </summary>
        public bool Equals(Field field)
        {
            return field.FieldID == m_fieldID;
        }

        /// <summary>
        /// Lets a caller compare against a raw id without building a Field; two null ids compare
        /// equal.
        /// </summary>
        public bool Equals(string fieldId)
        {
            return fieldId == m_fieldID;
        }
    }

    public class HiddenFieldSet : List<HiddenField>
    {
    }

    public class FieldSet : List<Field>
    {
        /// <summary>
        /// List&lt;Field&gt;.IndexOf uses the IEquatable&lt;Field&gt; implementation, so a
        /// throwaway Field holding only fieldId matches the first entry with that FieldID. Example:
        /// a set holding ids "A" and "B" returns 1 for "B" and -1 for "C".
        /// </summary>
        public int IndexOf(string fieldId)
        {
            Field field = new Field(fieldId);
            return base.IndexOf(field);
        }
    }
    
    public class RegExValidator
    {
        private String regExString;
        private String errorMsg;

        public String RegEx
        {
            get { return regExString; }
            set { regExString = value; }
        }

        public String ErrorMsg
        {
            get { return errorMsg; }
            set { errorMsg = value; }
        }
    }
    
    
    public class RangeValidator
    {
        private String type;
        private String minValue;
        private String maxValue;
        private String errorMsg;

        public String Type
        {
            get { return type; }
            set { type = value; }
        }

        public String Min
        {
            get { return minValue; }
            set { minValue = value; }
        }

        public String Max
        {
            get { return maxValue; }
            set { maxValue = value; }
        }

        public String ErrorMsg
        {
            get { return errorMsg; }
            set { errorMsg = value; }
        }
    }

    
    public class View
    {
    }
}
