/*
 * An application exception type with the standard constructors; the protected one lets
 * formatter-based serialization rebuild instances.
 */
using System;
using System.Runtime.Serialization;

namespace PriteTec.Common
{
    public class  PriteTecException:Exception
    {
        public PriteTecException()
        {
        }

        public PriteTecException(string message): base(message)
        {
        }

        public PriteTecException(string message, Exception innerException):base(message, innerException)
        {
        }

        protected PriteTecException(SerializationInfo info, StreamingContext context):base(info,context)
        {
        }

    }
}
