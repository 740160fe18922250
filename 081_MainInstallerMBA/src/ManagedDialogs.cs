using MainInstallerMBA.CustomDialogs;
using System;
using System.Collections.Generic;

namespace MainInstallerMBA
{
    /// <summary>
    /// Assign .NET override will be showed
    /// </summary>
    public class ManagedDialogs : List<Type>
    {
        /// <summary>
        /// Add dialog resoure
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public ManagedDialogs Add<T>()
            where T : BaseDialog
        {
            // List position is the wizard index UIShell navigates by; returns this so adds can
            // chain.
            base.Add(typeof(T));
            return this;
        }

        /// <summary>
        /// Unlike Add&lt;T&gt;, accepts any type; it must still derive from BaseDialog.
        /// </summary>
        public ManagedDialogs Add(Type type)
        {
            base.Add(type);
            return this;
        }

        public ManagedDialogs Clear()
        {
            base.Clear();
            return this;
        }

    }
}
