/*
 * Carries a NewConfigDescriptor as a message announcing that a new configuration was detected.
 */
using Melnoro.Import.OPC.Model.Client;

namespace Melnoro.Import.OPC.Messages
{
    class NewConfigDetected
    {
        public readonly NewConfigDescriptor ConfigDescriptor;

        public NewConfigDetected(NewConfigDescriptor configDescriptor)
        {
            ConfigDescriptor = configDescriptor;
        }
    }
}
