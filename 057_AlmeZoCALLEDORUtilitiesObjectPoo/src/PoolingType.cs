namespace AlmeZo.CALLEDOR.Utilities.ObjectPooling {
    /// <summary>
    /// Values start at 1, so default(PoolingType), which is 0, is none of the named members.
    /// </summary>
    public enum PoolingType
    {
        /// <summary>
        /// Normal Pooling, where a collection contains all the pooled objects.
        /// Least limitations on pools (currently)
        /// </summary>
        NormalPooling = 1,
        /// <summary>
        /// Weak references to all objects created, so if one is unreferenced
        /// the GC might handle it. But isn't guaranteed.
        /// </summary>
        WeakReferences,
        /// <summary>
        /// A type of pooling with which will throw away objects in an acceptable time,
        /// important for heavyweight objects.
        /// </summary>
        WeakPooling,
        /// <summary>
        /// A type of pooling that will result in creating new instances
        /// of the class each time an object is requested
        /// </summary>
        Runtime
    }



}
