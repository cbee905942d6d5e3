/*
 * Exception that wraps an inner exception under a message of its own.
 */
using System;

namespace Moonlit.Utility
{
    public class MoonlitFaultException : Exception
    {
        public MoonlitFaultException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
