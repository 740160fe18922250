/*
 * Describes a query operator: its id, parameter count, operator string, operand type, select mode,
 * quoting, label and an optional cast template. GetCastValue puts a value into the cast template.
 * The two variable-operand helpers find the "..." marker that stands for a repeatable parameter
 * list, then read its delimiter or splice in a value list.
 */
using System;
using System.Linq;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    /// <summary>
    /// Responsible for loading and parsing UIMeta Operator definitions.
    /// </summary>
    public class OperatorInfo
    {
        private static readonly String DILEMETER_OPERAND = "@Value";
        /// <summary>
        /// The character just before this marker in an operator string is taken as the delimiter
        /// between operands.
        /// </summary>
        private static readonly String INDICATOR_OF_VARIABLE_OPERAND = "...";
        private int _parameterNum;
        private String _operatorString;
        private OperandType type;
        private String id;
        private SelectMode mode;
        private bool autoQuote;
        private String castValueString;
        private bool varaibleParam = false;
        private String _labelID;

        public String OperatorID
        {
            get { return id; }
            set { id = value; }
        }
        public int ParameterNum
        {
            get { return _parameterNum; }
            set { _parameterNum = value; }
        }
        public String OperatorString
        {
            get { return _operatorString; }
            set { _operatorString = value; }
        }

        public OperandType OperandType
        {
            get { return type; }
            set { type = value; }
        }

        public SelectMode SelectMode
        {
            get { return mode; }
            set { mode = value; }
        }

        public bool AutoQuote
        {
            get { return autoQuote; }
            set { autoQuote = value; }
        }

        public String CastValueString
        {
            get { return castValueString; }
            set { castValueString = value; }
        }

        public bool VaraibleParam
        {
            get { return varaibleParam; }
            set { varaibleParam = value; }
        }

        public String LabelID
        {
            get { return _labelID; }
            set { _labelID = value; }
        }

        public String GetCastValue(String original)
        {
            if (castValueString != null && castValueString.Contains(DILEMETER_OPERAND))
            {
                return castValueString.Replace(DILEMETER_OPERAND, original);
            }

            return original;
        }

        public char GetDilemeterOfVariableOperand()
        {
            int index = OperatorString.IndexOf(INDICATOR_OF_VARIABLE_OPERAND);
            if (index == -1)
            {
                throw new AdHocQueryException(String.Format("Cannot find indicator of varaiable operand ({0}) from operator string ({1}).", INDICATOR_OF_VARIABLE_OPERAND, OperatorString));
            }

            if (index == 0)
            {
                throw new AdHocQueryException(String.Format("Cannot find delimiter of varaiable operand. There's no character in front of indicator ({0}).", INDICATOR_OF_VARIABLE_OPERAND));
            }

            return OperatorString[index - 1];
        }

        public String GetReplacedVariableOpString(String opStr, String variableListStr)
        {
            int beginPos = opStr.IndexOf("@1");
            int endPos = opStr.IndexOf(INDICATOR_OF_VARIABLE_OPERAND);
            return opStr.Substring(0, beginPos) +
                    variableListStr +
                    opStr.Substring(endPos + INDICATOR_OF_VARIABLE_OPERAND.Length);
        }
    }
}
