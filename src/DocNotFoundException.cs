/*
 * Exception for a document id that is absent from a document set. DocSet.GetDoc and
 * DocSet.RemoveDoc throw it, with the missing id in the message.
 */
using System;
using System.Runtime.Serialization;

namespace IXVEVO.Jarvis.DocProvider
{
    [Serializable]
    public class DocNotFoundException : Exception
    {
        public DocNotFoundException() {}

        public DocNotFoundException(string message) : base(message) {}

        public DocNotFoundException(string message, Exception innerException) : base(message, innerException) {}

        protected DocNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }
}
