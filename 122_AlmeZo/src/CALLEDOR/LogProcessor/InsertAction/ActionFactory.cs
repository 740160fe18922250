/*
 * Turns an insert-action XML tree into executable command objects. ActionFactory.Create dispatches
 * on an element's local name to one of three builders: stored-procedure calls with their parameter
 * bindings, loops that hold nested actions, and join actions. Loop bodies call back into
 * ActionFactory.Create, so actions nest to any depth. Each of the three builders wraps whatever it
 * throws in a FormatException that carries the element's XML. A failure deep in the tree therefore
 * arrives as a chain of exceptions running from the outermost element inward.
 */
using System;
using System.Xml.XPath;

namespace AlmeZo.CALLEDOR.LogProcessor.InsertAction
{
    /// <summary>
    /// Parse insert_action.xml to command
    /// </summary>
    class ActionFactory
    {
        /// <summary>
        /// Matching is on the local name only and is case-sensitive. Any other element throws
        /// NotSupportedException, which reaches the caller unwrapped unless an enclosing
        /// &lt;ForEach&gt; builder wraps it.
        /// </summary>
        public static ICommand Create(XPathNavigator actionNode)
        {
            switch (actionNode.LocalName)
            {
                case "CallStoredProcedure":
                    return CallStoredProcedureActionFactory.Create(actionNode);

                case "ForEach":
                    return ForEachActionFactory.Create(actionNode);

                case "Join":
                    return JoinValueActionFactory.Create(actionNode);

                default:
                    throw new NotSupportedException("<" + actionNode.LocalName + "> is not supported");
            }
        }
    }

    class CallStoredProcedureActionFactory
    {
        /// <summary>
        /// Reads the name attribute, then binds each &lt;param&gt; child in document order. The
        /// procedure's parameters therefore follow the order in which they appear in the XML.
        /// </summary>
        public static ICommand Create(XPathNavigator storedProcNode)
        {
            try
            {
                CallStoredProcedureAction storedProc = new CallStoredProcedureAction(getProcedureName(storedProcNode));
                bindParameters(storedProc, storedProcNode);
                return storedProc;
            }
            catch (Exception e)
            {
                throw new FormatException("Unable to create <CallStoredProcedure> from " + storedProcNode.OuterXml, e);
            }
        }

        private static void bindParameters(CallStoredProcedureAction storedProc, XPathNavigator storedProcNode)
        {
            // Only direct <param> children in no namespace are bound and other children are
            // ignored; a call without any <param> gets no parameters.
            XPathNodeIterator paramNodeIterator = storedProcNode.SelectChildren("param", "");
            if (paramNodeIterator == null)
                return;

            while (paramNodeIterator.MoveNext())
            {
                bindOneParameter(storedProc, paramNodeIterator.Current);
            }
        }

        private static string getProcedureName(XPathNavigator callSP)
        {
            // GetAttribute yields an empty string for a missing attribute, so an absent name and
            // an empty name both throw.
            string procedureName = callSP.GetAttribute("name", "");
            if (procedureName == null || procedureName.Length == 0)
            {
                throw new FormatException("Stored procedure name is not defined.");
            }

            return procedureName;
        }

        /// <summary>
        /// The name is read before the try, so a nameless &lt;param&gt; throws without the name
        /// wrapping below. Only FormatException is wrapped with the parameter name. A
        /// NotSupportedException from an unknown type or value tag passes through and is wrapped by
        /// Create with the whole call's XML instead.
        /// </summary>
        private static void bindOneParameter(CallStoredProcedureAction storedProc, XPathNavigator paramNode)
        {
            string paramName = getParamName(paramNode);

            try
            {
                System.Data.SqlDbType paramSqlDbType = getParamSqlDbType(paramNode);

                storedProc.AddParamBinding(
                    paramSqlDbType,
                    getParamBinding(paramNode, paramName));
            }
            catch (FormatException e)
            {
                throw new FormatException("Format error in <param name='" + paramName + "'>", e);
            }
        }

        /// <summary>
        /// Exactly one child element picks where the value comes from; zero elements or more than
        /// one throws FormatException. Text placed directly inside &lt;param&gt; is not counted.
        /// </summary>
        private static IParameterBinding getParamBinding(XPathNavigator paramNode, string paramName)
        {
            XPathNodeIterator valueTags = paramNode.SelectChildren(XPathNodeType.Element);
            if (valueTags == null)
                throw new FormatException("<param> has no value defined.");
            if (valueTags.Count > 1)
                throw new FormatException("<param> has more than one value defined.");
            if (!valueTags.MoveNext())
                throw new FormatException("<param> has no value defined.");

            XPathNavigator valueTag = valueTags.Current;

            switch (valueTag.LocalName)
            {
                case "valueSLFID":
                    // The id is the element's text read as an integer, so non-numeric text throws
                    // here. An absent path attribute yields an empty string.
                    int slfId = valueTag.ValueAsInt;
                    String path = valueTag.GetAttribute("path", "");
                    return ParamBindingFactory.BindingFromMessage(paramName, slfId, path);

                case "valueFromVariable":
                    // The element's text is passed as the variable name.
                    return ParamBindingFactory.BindingFromVariable(paramName, valueTag.Value);

                case "specialValue":
                    // The element's text names the special value to supply.
                    return ParamBindingFactory.BindingFromSpecialValue(paramName, valueTag.Value);

                default:
                    throw new NotSupportedException("Not supported tag: " + valueTag.LocalName);
            }
        }

        /// <summary>
        /// Maps a lowercase type name to SqlDbType. Matching is case-sensitive, so sqlDbType='Int'
        /// throws NotSupportedException. Types with no case here, such as text or varbinary, are
        /// rejected even though BindParamFromMessage can convert them.
        /// </summary>
        private static System.Data.SqlDbType getParamSqlDbType(XPathNavigator paramNode)
        {
            String sqlDbType = paramNode.GetAttribute("sqlDbType", "");
            if (sqlDbType == null || sqlDbType.Length == 0)
            {
                throw new FormatException("<param> has no sqlDbType attribute.");
            }

            switch (sqlDbType)
            {
                case "char":
                    return System.Data.SqlDbType.Char;

                case "nchar":
                    return System.Data.SqlDbType.NChar;

                case "varchar":
                    return System.Data.SqlDbType.VarChar;

                case "nvarchar":
                    return System.Data.SqlDbType.NVarChar;

                case "bit":
                    return System.Data.SqlDbType.Bit;

                case "int":
                    return System.Data.SqlDbType.Int;

                case "smallint":
                    return System.Data.SqlDbType.SmallInt;

                case "tinyint":
                    return System.Data.SqlDbType.TinyInt;

                case "datetime":
                    return System.Data.SqlDbType.DateTime;

                case "binary":
                    return System.Data.SqlDbType.Binary;

                case "bigint":
                    return System.Data.SqlDbType.BigInt;

                default:
                    throw new NotSupportedException("Unsupported sqlDbType: " + sqlDbType);
            }
        }

        private static string getParamName(XPathNavigator paramNode)
        {
            string paramName = paramNode.GetAttribute("name", "");
            if (paramName == null || paramName.Length == 0)
            {
                throw new FormatException("<param> without a name.");
            }

            return paramName;
        }
    }


    class ForEachActionFactory
    {
        public static ICommand Create(XPathNavigator foreachNode)
        {
            try
            {
                // A missing path attribute gives an empty string rather than null.
                ForEachAction foreachAction = new ForEachAction(foreachNode.GetAttribute("path", ""));
                String required = foreachNode.GetAttribute("required", "");
                // Only the exact string "true" sets Required; an absent attribute, "True" or "1"
                // leaves it false.
                foreachAction.Required = required.Equals("true") ? true : false;

                // bind actions in the body
                XPathNodeIterator bodyActions = foreachNode.Select("child::*[name()!='WhenExitLoop']");
                // Every child element except <WhenExitLoop> is a body action. Each is built
                // recursively and added in document order.
                if (bodyActions != null)
                {
                    while (bodyActions.MoveNext())
                    {
                        foreachAction.AddAction(ActionFactory.Create(bodyActions.Current));
                    }
                }

                // bind actions when exit loop
                XPathNodeIterator exitLoopActions = foreachNode.Select("WhenExitLoop/*");
                // Only the first element under any <WhenExitLoop> becomes the exit action. A
                // second one, in the same block or in another <WhenExitLoop>, throws, and the
                // catch below wraps that exception. Without any <WhenExitLoop>, WhenExitLoop is
                // never assigned.
                if (exitLoopActions != null && exitLoopActions.MoveNext())
                {
                    foreachAction.WhenExitLoop = ActionFactory.Create(exitLoopActions.Current);

                    if (exitLoopActions.MoveNext())
                    {
                        throw new FormatException("<ForEach> can have only one <WhenExitLoop> and <WhenExitLoop> in turns can have only one sub action.");
                    }
                }

                return foreachAction;
            }
            catch (Exception e)
            {
                throw new FormatException("Unable to create <ForEach> action from " + foreachNode.OuterXml, e);
            }
        }
    }


    class JoinValueActionFactory
    {
        public static ICommand Create(XPathNavigator joinNode)
        {
            try
            {
                // A missing slfid reads as an empty string, so int.Parse throws and the catch
                // turns that into a FormatException. Missing with or toVariable attributes pass
                // through as empty strings.
                int slfid = int.Parse(joinNode.GetAttribute("slfid", ""));
                string toValue = joinNode.GetAttribute("with", "");
                string variableName = joinNode.GetAttribute("toVariable", "");
                JoinValueAction jvAction = new JoinValueAction(slfid, toValue, variableName);

                // Default is assigned only when the attribute exists. Thus default='' sets an
                // empty default, while an absent attribute leaves the property untouched.
                XPathNavigator defaultNode = joinNode.SelectSingleNode("./@default");
                if (defaultNode != null)
                {
                    jvAction.Default = defaultNode.Value;
                }
                return jvAction;
            }
            catch (Exception e)
            {
                throw new FormatException("Unable to create <Join> action from " + joinNode.OuterXml, e);
            }
        }
    }
}
