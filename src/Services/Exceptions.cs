/*
 * Declares two exception types for the services layer: one with only a parameterless constructor,
 * and one that can carry a message and an inner exception and be rebuilt from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace ElraVio.Vcp.Services
{
    [Serializable]
    internal class NoInternetException : Exception
    {
        public NoInternetException()
        {
        }
    }

    [Serializable]
    internal class NotFoundException : Exception
    {
        public NotFoundException()
        {
        }

        public NotFoundException(string message) : base(message)
        {
        }

        public NotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets binary serialization recreate the exception, with the base constructor restoring
        /// the message and inner exception from the stored data.
        /// </summary>
        protected NotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }


}
