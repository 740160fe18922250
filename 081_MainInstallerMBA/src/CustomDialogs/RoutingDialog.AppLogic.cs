/*
 * Holds a shared dispatcher that builds a handler name from a radio button's name and calls that
 * method by reflection on the given target. The routing page's group handlers use it to reach
 * per-button logic.
 */
using System;
using System.Windows.Forms;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using RenmeNo.Configs;

namespace MainInstallerMBA.CustomDialogs
{
    public partial class
        RoutingDialog
    {
        /// <summary>
        /// 輪詢GroupBox中的RadioButton，並執行事件。
        /// </summary>
        /// <param name="target"></param>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private Action<object, object, EventArgs> delegateEvent = (target, sender, e) =>
        {
            string methodName = (sender as RadioButton).Name;
            // For a button named radSourceIP, the first letter is upper-cased and the suffix
            // appended, giving RadSourceIP_CheckedChanged.
            methodName = methodName.Remove(1).ToUpper() + methodName.Substring(1) + "_CheckedChanged";
            var method = target.GetType().GetMethod(methodName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // Only private instance methods are found. Buttons with no matching method, such as
            // radSourceDirect in the routing page, are skipped without error.
            if (method != null)
                method.Invoke(target, new object[] { sender, e });
        };
    }
}
