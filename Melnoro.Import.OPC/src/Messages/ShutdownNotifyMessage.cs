/*
 * Empty message class; the type alone signals a shutdown notification.
 */
namespace Melnoro.Import.OPC.Messages
{
    class ShutdownNotifyMessage
    {
    }
}
