/*
 * The library's own exception type, made from a message and, where there is one, the exception
 * that caused it.
 */
using System;

namespace NorbeRa
{
    public class NorbeRaException : Exception
    {
        public NorbeRaException(string message)
            : base(message)
        {
        }

        public NorbeRaException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
