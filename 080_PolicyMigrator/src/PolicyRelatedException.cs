using System;
using System.Runtime.Serialization;

namespace PolicyMigrator
{
    /// <summary>
    /// Signals a failure in importing one policy. SetPoliciesToDatabase catches it and continues
    /// with the next entity.
    /// </summary>
    [Serializable]
    public class PolicyRelatedException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the PolicyRelatedException class
        /// </summary>
        public PolicyRelatedException()
        {

        }

        /// <summary>
        /// Initializes a new instance of the PolicyRelatedException class with a specified error message that 
        /// describes the exception 
        /// </summary>
        /// <param name="message"></param>
        public PolicyRelatedException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of PolicyRelatedException class with a specified error message and a 
        /// reference the inner exception that is the cause of this exception
        /// It is used when a exception commonly arises in an application.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public PolicyRelatedException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes an instance of policy related exception class with serialized data.
        /// This constructor is necessary for object used in remote conversation
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected PolicyRelatedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

    }
}
