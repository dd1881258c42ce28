/*
 * Lets a component report errors to its subscribers through one event.
 */
using System;

namespace Grid
{
    public interface IError
    {
        event EventHandler<ErrorArgs> Error;
    }
}
