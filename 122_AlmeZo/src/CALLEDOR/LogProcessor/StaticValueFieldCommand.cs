/*
 * Field command that writes a fixed value, given as text, into a data row column. It converts the
 * text to the configured type and ignores the message.
 */
using System;
using System.Data;
using AlmeZo.CALLEDOR.MCP;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    class StaticValueFieldCommand : IFieldCommander
    {
        private readonly FieldCommandCategory m_dataType;
        private readonly string m_valueText;
        private readonly string m_fieldName;

        public StaticValueFieldCommand(FieldCommandCategory dataType, string name, string valueText)
        {
            m_dataType = dataType;
            m_valueText = valueText;
            m_fieldName = name;
        }

        public void Execute(Message mcpMessage, DataRow dataRow)
        {
            switch (m_dataType)
            {
                // Conversion happens on every Execute call, so text such as "abc" throws
                // FormatException and "70000" for Int16 throws OverflowException.
                case FieldCommandCategory.Int16:
                    dataRow[m_fieldName] = Convert.ToInt16(m_valueText);
                    break;
                case FieldCommandCategory.Int32:
                    dataRow[m_fieldName] = Convert.ToInt32(m_valueText);
                    break;
                case FieldCommandCategory.UInt16:
                    dataRow[m_fieldName] = Convert.ToUInt16(m_valueText);
                    break;
                case FieldCommandCategory.UInt32:
                    dataRow[m_fieldName] = Convert.ToUInt32(m_valueText);
                    break;
                case FieldCommandCategory.String:
                    dataRow[m_fieldName] = m_valueText;
                    break;
                // Any other category is rejected only when Execute runs, not when the command is
                // constructed.
                default:
                    throw new NotSupportedException("Unknow data type: " + m_dataType);
            }
        }
    }
}
