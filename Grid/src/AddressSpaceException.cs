/*
 * An Exception subclass that carries only a message string and adds nothing else.
 */
using System;

namespace Grid
{
    public class AddressSpaceException : Exception
    {
        public AddressSpaceException(string message)
            : base(message)
        { }
    }
}
