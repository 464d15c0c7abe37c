/*
 * Exception for an unknown document set id. DocSetManager throws it, and the services' Launch
 * methods catch it and close with Failed.
 */
using System;
using System.Runtime.Serialization;

namespace IXVEVO.Jarvis.DocProvider
{
    [Serializable]
    public class DocSetNotFoundException : Exception
    {
        public DocSetNotFoundException() {}

        /// <summary>
        /// The manager calls this constructor with the bare id, so Message holds only that id.
        /// </summary>
        public DocSetNotFoundException(string message) : base(message) {}

        public DocSetNotFoundException(string message, Exception innerException) : base(message, innerException) {}

        protected DocSetNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }
}
