/*
 * Builds dashless GUID strings and converts between GUID and TUID forms; both forms keep the same
 * 32 hex digits, and only the dash positions change.
 */
using Core.Utility.CommandUtil.Util.Interface;
using System;

namespace Core.Utility.CommandUtil.Util
{
    public class StringUtil : IStringUtil
    {
        public string NewGuidWithNoDash()
        {
            return (Guid.NewGuid().ToString().Replace("-", ""));
        }

        public string ConvertTuidToGuid(string tuid)
        {
            return (new Guid(tuid.Replace("-", string.Empty))).ToString("D").ToUpper();
        }

		public string ConvertGuidToTuid(string guid)
		{
			// Each insert shifts the later positions, giving groups 12-8-4-4-4, e.g.
			// XXXXXXXXXXXX-XXXXXXXX-XXXX-XXXX-XXXX.
			int[] arrDash = { 12, 21, 26, 31 };
			string tuid = guid.Replace("-", string.Empty).ToUpper();
			foreach (int index in arrDash)
			{
				tuid = tuid.Insert(index, "-");
			}
			return tuid;
		}
    }
}
