/*
 * An exception that takes no arguments and carries no message or data of its own.
 */
using System;

namespace Melnoro.Model.SharedClasses.ModelExceptions
{
    public class CancelWaitException : Exception
    {
        public CancelWaitException()
        {
        }
    }
}
