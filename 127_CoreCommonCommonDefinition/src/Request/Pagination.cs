/*
 * Paging request whose offset and limit default to -1 when JSON omits them.
 */
using Newtonsoft.Json;
using System;

namespace Core.Common.CommonDefinition.Request
{
    public class Pagination
    {
        [JsonProperty(Order = 1)]
        public Int32 offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        [JsonProperty(Order = 2)]
        public Int32 limit
        {
            get { return _limit; }
            set { _limit = value; }
        }

        /// <summary>
        /// -1 marks a value that was not sent. An explicit 0 from JSON still replaces it through
        /// the setter.
        /// </summary>
        private Int32 _offset = -1;
        private Int32 _limit = -1;
    }
}
