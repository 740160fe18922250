/*
 * Supplies a stored-procedure parameter's value from one element of the message being processed,
 * found by its numeric id. With path "" the element is looked up in the message's own element
 * list, and with "/" in its root's list. A missing element binds DBNull. Otherwise the element is
 * read with the accessor that matches the parameter's SqlDbType.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.MCP;

namespace AlmeZo.CALLEDOR.LogProcessor.InsertAction
{
    class BindParamFromMessage : IParameterBinding
    {
        readonly string m_paramName;
        readonly int m_slfId;
        readonly string m_path;

        /// <summary>
        /// Leaves the path empty, so lookups use the message's own elements.
        /// </summary>
        public BindParamFromMessage(int slfId, string paramName)
        {
            m_slfId = slfId;
            m_paramName = paramName;
            m_path = string.Empty;
        }

        public BindParamFromMessage(int slfId, string paramName, string path)
        {
            if (paramName == null || path == null)
            {
                throw new ArgumentNullException();
            }

            m_slfId = slfId;
            m_paramName = paramName;

            // Any path other than these two is rejected at construction, so a bad setting fails
            // when the binding is created rather than on first use.
            if (!path.Equals("/") && !path.Equals(""))
                throw new NotSupportedException("Currently path only supports '' and '/'");

            m_path = path;
        }

        public String Path
        {
            get { return m_path; }
        }

        public void BindParameter(SqlParameter param, ICommandArgs args)
        {
            MsgElement element = null;
            bool notFound = false;

            if (m_path.Equals(""))
            {
                if (args.MCPMessage.Elements.Contains(m_slfId))
                {
                    element = args.MCPMessage.Elements.GetById(m_slfId);
                }
                else
                {
                    notFound = true;
                }
            }
            else if (m_path.Equals("/"))
            {
                if (args.MCPMessage.Root.Elements.Contains(m_slfId))
                {
                    element = args.MCPMessage.Root.Elements.GetById(m_slfId);
                }
                else
                {
                    notFound = true;
                }
            }
            else
            {
                throw new NotSupportedException("Currently path only supports '' and '/'");
            }

            // A missing element binds DBNull instead of throwing, so absent message fields become
            // SQL NULL.
            if (notFound)
            {
                param.Value = DBNull.Value;
                return;
            }

            // The SqlDbType already set on the parameter, not the element, decides which accessor
            // reads the element. Types without a case throw NotSupportedException.
            switch (param.SqlDbType)
            {
                case SqlDbType.Int:
                case SqlDbType.SmallInt:
                case SqlDbType.TinyInt:
                    param.Value = element.GetInt32();
                    break;

                case SqlDbType.DateTime:
                    try
                    {
                        // A dash-separated date and time is tried first, then a slash-separated
                        // one. M, d, H, m and s accept one or two digits. The null provider means
                        // the current culture, and a string that matches neither format throws
                        // FormatException out of the second attempt.
                        param.Value = DateTime.ParseExact(element.GetString(), "yyyy'-'M'-'d H':'m':'s", null);
                    }
                    catch (FormatException)
                    {
                        param.Value = DateTime.ParseExact(element.GetString(), "yyyy'/'M'/'d H':'m':'s", null);
                    }
                    break;

                case SqlDbType.Char:
                case SqlDbType.NChar:
                case SqlDbType.NText:
                case SqlDbType.NVarChar:
                case SqlDbType.Text:
                case SqlDbType.VarChar:
                    param.Value = element.GetString();
                    break;

                case SqlDbType.Bit:
                    // Any nonzero integer binds true and zero binds false.
                    param.Value = (element.GetInt32() == 0) ? false : true;
                    break;

                case SqlDbType.Binary:
                case SqlDbType.Image:
                case SqlDbType.VarBinary:
                    param.Value = element.GetBytes();
                    break;

                case SqlDbType.BigInt:
                    param.Value = element.GetInt64();
                    break;

                default:
                    throw new NotSupportedException("Unsupported SqlDbType: " + param.SqlDbType);
            }
        }

        public string ParameterName
        {
            get { return m_paramName; }
        }
    }
}
