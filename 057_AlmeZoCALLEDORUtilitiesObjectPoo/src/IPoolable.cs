namespace AlmeZo.CALLEDOR.Utilities.ObjectPooling
{
    /// <summary>
    /// This interface declares the methods that every poolable object must implement
    /// </summary>
    public interface IPoolable
    {
        /// <summary>
        /// The object pool will call this method when the object is created for
        /// the first time. 
        /// </summary>
        void Construct(object configuration);

        /// <summary>
        /// The object pool will call this method on an object that goes back into the pool,
        /// after it has been deactivated. This method should clean all the state
        /// associated with previous work, the object will be reactivated again if 
        /// a client requests it
        /// </summary>
        void Create();

        /// <summary>
        /// The object pool will call this method for an object that is requested by a 
        /// client. After this has been called, the object will be ready for incoming run requests
        /// </summary>
        void Activate();

        /// <summary>
        /// The object pool will call this method for an object that is being returned into
        /// the pool by a previous client. This basically signals the end of a client's usage of
        /// the object. State may not be cleaned in this method
        /// </summary>
        void Deactivate();

        /// <summary>
        /// The object pool will call this method if the object is in poolingType = Runtime, and
        /// the object pool requires that the object be destroyed instead of being pooled. This method
        /// should perform all the necessary steps for an object's destruction (i.e, releasing resources).
        /// </summary>
        void Destroy();

    }
}
