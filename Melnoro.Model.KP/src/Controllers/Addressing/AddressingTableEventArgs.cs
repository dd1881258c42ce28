/*
 * Event data that carries the addressing table a change concerns and the state it is in, both set
 * once in the constructor.
 */
using System;

namespace Melnoro.Model.KP.Controllers.Addressing
{
    public class AddressingTableEventArgs : EventArgs
    {
        public AddressingTableEventArgs(TableAddressing table, AddressingTableStates state)
        {
            TableAddressing = table;
            State = state;
        }

        public AddressingTableStates State { get; private set; }
        public TableAddressing TableAddressing { get; private set; }
    }
}
