/*
 * Wraps three native configuration calls behind ITMICfgApi: each method hands
 * Win32Wrapper.DllImport a delegate type and a callback that casts the delegate it receives,
 * invokes it, and turns the native int result into an adapter. A return of zero maps to Success
 * and any other value to Fail.
 */
using System;
using RenmeNo.Commons;
using RenmeNo.Commons.Win32Manager.BRAVIBEXCfgApi;
using RenmeNo.Enums;
using RenmeNo.Interfaces;
using RenmeNo.Modules;

namespace RenmeNo.Repositories
{
    /// <summary>
    /// BRAVIBEXCfgApi.dll
    /// </summary>
    public class BRAVIBEXCfgApiRepository : BaseLib, ITMICfgApi
    {
        public Win32Wrapper win32 { get; private set; }

        public BRAVIBEXCfgApiRepository(Action<LogLevelEx, string> Log, Win32Wrapper win32) : base(Log)
        {
            this.win32 = win32;
        }

        /// <summary>
        /// Only a state comes back: AdapterBase has no Outstring, and this call yields no text.
        /// </summary>
        AdapterBase ITMICfgApi.BRAVIBEX_setCfgData(string name, string value)
        {
            return win32.DllImport(typeof(BRAVIBEX_setCfgData), delegateDBSchema =>
            {
                ResultState state = ResultState.Fail;
                if (((BRAVIBEX_setCfgData)delegateDBSchema)(name, value) == 0)
                    state = ResultState.Success;

                return new AdapterBase(state);
            });
        }

        Adapter ITMICfgApi.BRAVIBEX_getCfgData(string name)
        {
            var buf = new System.Text.StringBuilder(UInt16.MaxValue);
            UInt16 buf_len = UInt16.MaxValue;

            // The buffer is sized to the largest length buf_len can carry, and that length is
            // passed to the native call; on a nonzero result Outstring is empty.
            return win32.DllImport(typeof(BRAVIBEX_getCfgData), delegateDBSchema =>
            {
                // buf_len is passed by reference, but its value after the call is not read here;
                // only the text in buf is used.
                int result = ((BRAVIBEX_getCfgData)delegateDBSchema)(name, buf, ref buf_len);
                string outString = result == 0 ? buf.ToString() : string.Empty;
                ResultState state = ResultState.Fail;
                if (result == 0)
                    state = ResultState.Success;

                return new Adapter(outString, state);
            });
        }

        /// <summary>
        /// Like the setter, this reports only success or failure for the given ProductID, with no
        /// output text.
        /// </summary>
        AdapterBase ITMICfgApi.BRAVIBEX_CfgUnregister(string ProductID)
        {
            return win32.DllImport(typeof(BRAVIBEX_CfgUnregister), delegateDBSchema =>
            {
                ResultState state = ResultState.Fail;
                if (((BRAVIBEX_CfgUnregister)delegateDBSchema)(ProductID) == 0)
                    state = ResultState.Success;

                return new AdapterBase(state);
            });
        }
    }
}
