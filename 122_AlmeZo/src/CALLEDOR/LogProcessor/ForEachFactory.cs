/*
 * Turns a ForEach XML node into a ForEachCommand. The path attribute must be non-empty, and the
 * required attribute is read as an integer where any value above zero means required. The node's
 * BulkInsert children become the command's child commands.
 */
using System;
using System.Xml.XPath;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    public class ForEachFactory
    {
        public static ICommand GetForEachCommand(XPathNavigator xpn, IDataTableFactory tableFactory, LogSignature signature = null) 
        {
            String path = null;
            bool required = false;

            if (xpn == null) { throw new ArgumentNullException(); }
            if ("" == (path = xpn.GetAttribute(LogMeta.Command_ForEach_Path, ""))) { throw new ArgumentNullException(); }
            // TryParse leaves 0 for text such as "true", so required="1" counts as required but
            // required="true" does not.
            if ("" != xpn.GetAttribute(LogMeta.Command_ForEach_Required, "")) 
            {
                int requiredFlag = 0;
                Int32.TryParse(xpn.GetAttribute(LogMeta.Command_ForEach_Required, ""), out requiredFlag);

                if (requiredFlag > 0)
                {
                    required = true;
                }
            }

            ForEachCommand forEachCmd = new ForEachCommand(path, required);

            List<ICommand> batchCmds = BulkInsertFactory.GetBulkInserts(xpn.SelectChildren(LogMeta.Command_BulkInsert, ""), tableFactory, signature);
            forEachCmd.ChildBatchCmds.AddRange(batchCmds);

            return forEachCmd;
        }
    }
}
