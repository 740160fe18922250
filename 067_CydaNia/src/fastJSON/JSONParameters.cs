namespace fastJSON
{
    /// <summary>
    /// Options read by the fastJSON serializer and deserializer. Call FixValues after setting them
    /// so that conflicting flags are settled.
    /// </summary>
    public sealed class JSONParameters
    {
        /// <summary>
        /// For Json: Serialize Properties with no setter defined (default : false)
        /// </summary>
        public bool ShowReadOnlyProperties = false;
        /// <summary>
        /// For Json: Serialize the $types for every object (default : false)
        /// </summary>
        public bool UsingGlobalTypes = false;
        /// <summary>
        /// For Json: Use the optimized fast Dataset Schema format (default : true)
        /// </summary>
        public bool UseOptimizedDatasetSchema = true;
        /// <summary>
        /// For all: Use the fast GUID format (default : true)
        /// </summary>
        public bool UseFastGuid = true;
        /// <summary>
        /// For Json: Serialize null values (default : true)
        /// </summary>
        public bool SerializeNullValues = true;
        /// <summary>
        /// For Json: DeSerialize ignoring case (default : false)
        /// </summary>
        public bool IgnoreCaseOnDeserialize = false;
        /// <summary>
        /// For Json: Anonymous types have read only properties 
        /// </summary>
        public bool EnableAnonymousTypes = false;
        /// <summary>
        /// For Json: Output string key dictionaries as "k"/"v" format (default : false) 
        /// </summary>
        public bool UseExtensions = false;
        /// <summary>
        /// For all: Use UTC dates instead of local (default: true).
        /// </summary>
        public bool UseUTCDateTime = true;

        public void FixValues()
        {
            // UsingGlobalTypes only stays on together with UseExtensions. Without extensions it is
            // always cleared, whatever was set.
            if (UseExtensions == false) // disable conflicting params
                UsingGlobalTypes = false;
        }
    }
}
