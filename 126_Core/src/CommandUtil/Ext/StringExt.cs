/*
 * Converts between two dash layouts of the same 32 characters. All dashes are stripped first, and
 * dashes are then inserted one at a time. Each insert index already counts the dashes inserted
 * before it.
 */
namespace CommandUtil.Ext
{
    public static class StringExt
    {
        public static string ToTuid(this string guid)
        {
            // For 32 characters this yields groups of 12-8-4-4-4; shorter input makes Insert throw
            // ArgumentOutOfRangeException.
            int[] indexAry = new int[] { 12, 21, 26, 31 };
            var s = guid.Replace("-", string.Empty);
            foreach (var index in indexAry)
            {
                s = s.Insert(index, "-");
            }

            return s;
        }

        public static string ToGuid(this string tuid)
        {
            // For 32 characters this yields the usual 8-4-4-4-12 grouping.
            int[] indexAry = new int[] { 8, 13, 18, 23 };
            var s = tuid.Replace("-", string.Empty);
            foreach (var index in indexAry)
            {
                s = s.Insert(index, "-");
            }

            return s;
        }
    }
}
