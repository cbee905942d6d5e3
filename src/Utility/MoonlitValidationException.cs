/*
 * Message-only exception; server errors reach SqbClient callers as this type.
 */
using System;

namespace Moonlit.Utility
{
    public class MoonlitValidationException : Exception
    {
        public MoonlitValidationException(string message) : base(message)
        {
        }
    }
}
