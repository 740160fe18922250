/*
 * Holds integer path steps as a list whose ToString joins them with slashes, so [3, 12] gives
 * "3/12" and an empty chain gives an empty string.
 */
using System.Text;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    public class PathChain : List<int>
    {
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            this.ForEach(elm =>
            {
                sb.Append(elm + "/");
            });
            int len = sb.Length > 0 ? sb.Length - 1 : 0;
            return sb.ToString(0, len);
        }
    }
}
