using System;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    /// <summary>A query document the engine can't turn into a command (no part holds this class; written from its callers).</summary>
    public class AdHocQueryException : Exception
    {
        public AdHocQueryException(string message) : base(message) { }
    }
}

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    /// <summary>UIMeta.xml holds an id more than once (no part holds this class; written from UIMetaQuery).</summary>
    public class UIMetaQueryException : Exception
    {
        public UIMetaQueryException(string message) : base(message) { }
    }
}
