/*
 * Builds and runs commands that append one typed field to an MCP message. GetSpecialValue reads an
 * <AddField> element's slfid and dataType attributes and its single <specialValue> child, then
 * wraps them in an AddValueCommand. Each later Execute asks SpecialValueProvider for the named
 * value using that call's arguments, converts it to the configured type and adds it under the
 * slfid. Errors in the rule surface when it is read; conversion errors surface only when a message
 * is processed.
 */
using System;
using System.Xml.XPath;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    class AddValueCommand : ICommand
    {
        private int m_slfId;
        private FieldDataType m_valueType;
        private string m_specialName;
        public AddValueCommand(int slfId, FieldDataType valueType, string specialName)
        {
            m_slfId = slfId;
            m_valueType = valueType;
            m_specialName = specialName;
        }

        public void Execute(ICommandArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args is null");
            }
            if (args.MCPMessage == null)
            {
                throw new ArgumentNullException("args.MCPMessage is null");
            }
            
            // The value is fetched on every Execute, so one command instance serves many messages;
            // only the name, id and type are fixed at construction.
            Object value = SpecialValueProvider.GetValue(m_specialName, args);
            // Convert turns a null value into an empty string or zero, and throws
            // OverflowException when a number does not fit: 40000 fails as Int16 but succeeds as
            // UInt16.
            switch (m_valueType)
            {
                case FieldDataType.String:
                    args.MCPMessage.Add(m_slfId, Convert.ToString(value));
                    break;
                case FieldDataType.Int32:
                    args.MCPMessage.Add(m_slfId, Convert.ToInt32(value));
                    break;
                case FieldDataType.UInt32:
                    args.MCPMessage.Add(m_slfId, Convert.ToUInt32(value));
                    break;
                case FieldDataType.Int16:
                    args.MCPMessage.Add(m_slfId, Convert.ToInt16(value));
                    break;
                case FieldDataType.UInt16:
                    args.MCPMessage.Add(m_slfId, Convert.ToUInt16(value));
                    break;
                // Enum.Parse at load time accepts any FieldDataType name, so a type without a case
                // here passes parsing and fails only here, once per message.
                default:
                    throw new NotSupportedException(
                        "Special value data type is not support: " + m_valueType);

            }
            
        }
    }

    public class AddFieldFactory
    {
        public static ICommand GetSpecialValue(XPathNavigator xpn)
        {
            if (xpn == null)
            {
                throw new ArgumentNullException();
            }
            // GetAttribute returns an empty string for a missing attribute, so an absent or
            // non-numeric slfid throws FormatException here before dataType is looked at.
            int slfid = Int32.Parse(xpn.GetAttribute("slfid", ""));
            string dataTypeString = xpn.GetAttribute("dataType", "");
            FieldDataType valueType = convertDataTypeString(slfid, dataTypeString);

            

            XPathNodeIterator valueIter = xpn.SelectChildren(XPathNodeType.Element);
            if (valueIter == null)
            {
                throw new FormatException("no value defined.");
            }
            // Count is checked before MoveNext so that two or more child elements are rejected
            // rather than only the first being used.
            if (valueIter.Count > 1)
            {
                throw new FormatException("more than one value defined.");
            }
            if (!valueIter.MoveNext())
            {
                throw new FormatException("no value defined.");
            }

            XPathNavigator valueNav = valueIter.Current;
            if (valueNav.LocalName.Equals("specialValue"))
            {
                return GetSpecialValue(valueNav.Value, slfid, valueType);
            }
            throw new NotSupportedException("Not support under <AddField>: " +
                valueNav.LocalName);
        }

        private static FieldDataType convertDataTypeString(int slfid, string dataType)
        {
            try
            {
                // Matching ignores case, so dataType="int32" and "Int32" both select Int32; any
                // parse failure is rethrown as FormatException naming the slfid.
                return (FieldDataType)
                    Enum.Parse(typeof(FieldDataType), dataType, true);
            }
            catch
            {
                throw new FormatException(
                    String.Format("<AddField slfid='{0}'> has invalid 'dataType' attribute: {1}",
                    slfid, dataType));
            }
        }
        public static ICommand GetSpecialValue(string specialValueName,
            int slfid, FieldDataType valueType)
        {
            if (specialValueName == null)
            {
                throw new ArgumentNullException();
            }
            return new AddValueCommand(slfid, valueType, specialValueName);
        }
    }
}
