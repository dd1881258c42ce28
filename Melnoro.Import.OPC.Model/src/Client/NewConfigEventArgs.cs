/*
 * Event payload that carries one configuration descriptor to ConfigChanged subscribers.
 */
using System;

namespace Melnoro.Import.OPC.Model.Client
{
    public class NewConfigEventArgs : EventArgs
    {
        public readonly NewConfigDescriptor ConfigDescriptor;

        public NewConfigEventArgs(NewConfigDescriptor configDescriptor)
        {
            ConfigDescriptor = configDescriptor;
        }
    }
}
