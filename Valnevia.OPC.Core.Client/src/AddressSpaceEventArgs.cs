/*
 * Event arguments holding a read-only 64-bit operation identifier fixed at construction.
 */
namespace Valnevia.OPC.Core.Client
{
  public class AddressSpaceEventArgs : System.EventArgs
  {
    public AddressSpaceEventArgs(long operationId)
    {
      OperationId = operationId;
    }

    public long OperationId
    {
      get;
    }
  }
}
