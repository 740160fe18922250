/*
 * Holds per-run installer state: a string-keyed session map, the WiX bootstrapper launch action,
 * and a status kept as an int.
 */
using System;
using System.Collections.Generic;
using Microsoft.Tools.WindowsInstallerXml;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using RenmeNo.Enums;
using ActionState = MainInstallerMBA.ActionState;

namespace RenmeNo.Modules
{
    /// <summary>
    /// 執行階段變數
    /// </summary>
    public class AppRuntime
    {
        /// <summary>
        /// 執行階段變數
        /// </summary>
        public AppRuntime()
        {
            // Starts the session map empty rather than null, so callers can add keys without a
            // null check.
            Session = new Dictionary<string, string>();
            Action = LaunchAction.Unknown;
            // State holds the ActionState enum as its int value, starting at None.
            State = (int)ActionState.None;
        }

        /// <summary>
        /// Session 物件
        /// </summary>
        public Dictionary<string, string> Session { get; set; }

        /// <summary>
        /// 動作
        /// </summary>
        public LaunchAction Action { get; set; }

        /// <summary>
        /// 狀態
        /// </summary>
        public int State { get; set; }
    }
}
